namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credentials an entry gives once processed.
    /// </summary>
    public class CredentialInfo
    {
        /// <summary>
        /// Both values are null until set.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
