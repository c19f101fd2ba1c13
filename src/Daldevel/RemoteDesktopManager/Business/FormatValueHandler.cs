namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Turns a CSV value into the value of the property it is mapped to.
    /// </summary>
    public delegate object FormatValueHandler(string value, string propertyName);
}
