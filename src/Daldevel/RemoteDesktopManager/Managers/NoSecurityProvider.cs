namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Keeps the data as it is.
    /// </summary>
    public class NoSecurityProvider : BaseSecurityProvider
    {
        public override string Name => "None";

        public override string Encrypt(string data)
        {
            // Input comes back unchanged in both directions.
            return data;
        }

        public override string Decrypt(string data)
        {
            return data;
        }
    }
}
