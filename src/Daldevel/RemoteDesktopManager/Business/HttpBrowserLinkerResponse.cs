using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The answer to a browser extension request (JSON).
    /// </summary>
    public class HttpBrowserLinkerResponse
    {
        /// <summary>
        /// The request type is set at construction, so every response names the request it answers.
        /// </summary>
        public HttpBrowserLinkerResponse(string requestType)
        {
            RequestType = requestType;
        }

        public string RequestType { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Starts false; a handler must set it once the request succeeds.
        /// </summary>
        public bool Success { get; set; }

        public string Error { get; set; }

        public string Nonce { get; set; }

        public string Verifier { get; set; }

        public string AppName { get; set; }

        public string Version { get; set; }

        public HttpBrowserLinkerCapabilities Capabilities { get; set; }

        /// <summary>
        /// Not derived from Entries; it holds whatever the handler sets, and zero until then.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Get-only and created empty, so handlers add entries to this list rather than replace it.
        /// </summary>
        public List<HttpBrowserLinkerResponseEntry> Entries { get; } = new List<HttpBrowserLinkerResponseEntry>();
    }

    /// <summary>
    /// What the application offers the browser extension.
    /// </summary>
    public class HttpBrowserLinkerCapabilities
    {
        public bool PrivateVaultSupported { get; set; }
    }

    /// <summary>
    /// An entry whose login the browser extension may fill in.
    /// </summary>
    public class HttpBrowserLinkerResponseEntry
    {
        public string Name { get; set; }

        public string Icon { get; set; }

        public string Uuid { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public string Otp { get; set; }

        public string UsernameHtmlElementName { get; set; }

        public string PasswordHtmlElementName { get; set; }

        public string SubmitHtmlElementName { get; set; }

        public string DomainHtmlElementName { get; set; }

        public string OtpHtmlElementName { get; set; }

        public string CustomJavascript { get; set; }

        public bool MustRetrievePassword { get; set; }

        /// <summary>
        /// May be null when the entry has no custom fields to fill.
        /// </summary>
        public WebCredentialCustomAutoFillHtmlItem[] WebCustomAutoFillHtmlItem { get; set; }
    }

    /// <summary>
    /// A page field the browser extension fills with a value of the entry.
    /// </summary>
    public class WebCredentialCustomAutoFillHtmlItem
    {
        public string FormID { get; set; }

        public string HtmlControlID { get; set; }

        public string InputType { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
