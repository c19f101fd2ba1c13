using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A browser extension associated with the application, and the AES key it shares.
    /// </summary>
    [Serializable]
    public class HttpBrowserLinkerInfo
    {
        /// <summary>
        /// Identifies the associated extension.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The key shared with the extension; requests past the association are encrypted with it.
        /// </summary>
        public string AesKey { get; set; }

        public string Realm { get; set; }
    }
}
