namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class HelperService
    {
        /// <summary>
        /// The port of a "host:port" value; -1 when it names none.
        /// </summary>
        public static int ExtractPort(string value)
        {
            var index = value?.LastIndexOf(':') ?? -1;
            return index >= 0 && int.TryParse(value.Substring(index + 1), out var port) ? port : -1;
        }
    }
}
