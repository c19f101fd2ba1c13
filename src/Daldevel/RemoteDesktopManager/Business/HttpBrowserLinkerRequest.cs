using System.Security.Cryptography;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Handles one type of browser extension request, filling the response.
    /// </summary>
    public delegate void RequestHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes);

    /// <summary>
    /// A request of the browser extension (JSON). Past the association, the values are AES encrypted and Base64
    /// encoded with the shared key and the nonce as initialization vector.
    /// </summary>
    public class HttpBrowserLinkerRequest
    {
        /// <summary>
        /// Selects the RequestHandler that answers the request.
        /// </summary>
        public string RequestType { get; set; }

        public string Id { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Serves as the AES initialization vector for the values of this request.
        /// </summary>
        public string Nonce { get; set; }

        public string Verifier { get; set; }

        public string ApplicationKey { get; set; }

        public string Realm { get; set; }

        public string Url { get; set; }

        public string SubmitUrl { get; set; }

        public string Uuid { get; set; }

        public string Name { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string ImageBytes { get; set; }

        public string DestinationGroup { get; set; }

        /// <summary>
        /// A bool, so unlike the Base64 string values it cannot carry encrypted text.
        /// </summary>
        public bool PrivateVault { get; set; }
    }
}
