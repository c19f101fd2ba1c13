using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The credential part of an entry. It also holds the HostDomain of every kind except folders.
    /// </summary>
    [Serializable]
    public class CredentialsConnection
    {
        public CredentialResolverConnectionType CredentialType { get; set; }
        public string ConnectionSubType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string APIID { get; set; }
        public string APIKey { get; set; }
        public string APIUrl { get; set; }
        public PrivateKeyType PrivateKeyType { get; set; }
        public string PrivateKeyFileName { get; set; }
        public string PrivateKeyData { get; set; }
        public string PrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        public string PrivateKeyOverrideUsername { get; set; }
        public string PrivateKeyOverridePassword { get; set; }

        /// <summary>
        /// True only when no user name, password, API ID or API key is set and no private key type
        /// is chosen. Domain, APIUrl and the key fields themselves are not checked.
        /// </summary>
        [XmlIgnore]
        public bool IsEmptyEmbeddedCredentials => string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password) && string.IsNullOrEmpty(APIID) && string.IsNullOrEmpty(APIKey) && PrivateKeyType == PrivateKeyType.None;

        /// <summary>
        /// Copies the key settings into a new object; PrivateKeyConnectionID is left unset.
        /// </summary>
        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyType = PrivateKeyType,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyData = PrivateKeyData,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
                PrivateKeyOverrideUsername = PrivateKeyOverrideUsername,
                PrivateKeyOverridePassword = PrivateKeyOverridePassword
            };
        }
    }

    /// <summary>
    /// What a browser extension needs of a web login page.
    /// </summary>
    public interface IWebConnection
    {
        WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; }
    }

    /// <summary>
    /// One extra form field to fill on a web page. Its strings start empty rather than null.
    /// </summary>
    [Serializable]
    public class WebCustomAutoFillHtmlItem
    {
        public string FormID { get; set; } = string.Empty;
        public string HtmlControlID { get; set; } = string.Empty;
        public string InputType { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Set at run time only and never saved. GetResolvedValue falls back to Value only when
        /// this is null; an empty string still wins.
        /// </summary>
        [XmlIgnore]
        public string ResolvedValue { get; set; }

        public string GetResolvedValue()
        {
            return ResolvedValue ?? Value;
        }
    }

    [Serializable]
    public class DataEntryConnectionTypeInfo
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public DataEntryConnectionTypeInfo()
        {
        }

        public DataEntryConnectionTypeInfo(DataEntryConnectionType dataEntryConnectionType, string subType)
        {
            DataEntryConnectionType = dataEntryConnectionType;
            SubType = subType;
        }

        public DataEntryConnectionType DataEntryConnectionType { get; set; }
        public string SubType { get; set; }
    }

    [Serializable]
    public class DataEntryConnection : IWebConnection
    {
        public DataEntryConnection()
        {
            ConnectionTypes = new List<DataEntryConnectionTypeInfo>();
        }

        /// <summary>
        /// Not serialized itself; ConnectionTypeInfos carries it to and from XML as an array.
        /// </summary>
        [XmlIgnore]
        public List<DataEntryConnectionTypeInfo> ConnectionTypes { get; set; }

        public DataEntryConnectionTypeInfo[] ConnectionTypeInfos
        {
            // Reading returns a copy, so changing the returned array does not change
            // ConnectionTypes.
            get { return ConnectionTypes.ToArray(); }
            // A null array sets an empty list, so ConnectionTypes is never null after loading.
            set { ConnectionTypes = value?.ToList() ?? new List<DataEntryConnectionTypeInfo>(); }
        }

        public string Url { get; set; } = string.Empty;
        public bool UrlUseRegularExpression { get; set; }
        public string RegularExpression { get; set; } = string.Empty;
        public bool EnableWebBrowserExtension { get; set; }
        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeAccount { get; set; }
        /// <summary>
        /// HostUserName and HostPassword read UserName and Password here, not their Web-prefixed
        /// counterparts.
        /// </summary>
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
        public string UsernameHtmlElementName { get; set; } = string.Empty;
        public string PasswordHtmlElementName { get; set; } = string.Empty;
        public string SubmitHtmlElementName { get; set; } = string.Empty;
        public string DomainHtmlElementName { get; set; } = string.Empty;
        public string CustomJavaScript { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an empty array rather than null, so it can be enumerated right away.
        /// </summary>
        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; } = new WebCustomAutoFillHtmlItem[0];
        /// <summary>
        /// The Web-prefixed members form a second, separate set of login-page settings beside the
        /// ones above.
        /// </summary>
        public bool WebUrlUseRegularExpression { get; set; }
        public string WebRegularExpression { get; set; } = string.Empty;
        public bool WebEnableWebBrowserExtension { get; set; }
        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeWeb { get; set; }
        public string WebUserName { get; set; } = string.Empty;
        public string WebPassword { get; set; } = string.Empty;
        public string WebDomain { get; set; } = string.Empty;
        public string WebUsernameHtmlElementName { get; set; } = string.Empty;
        public string WebPasswordHtmlElementName { get; set; } = string.Empty;
        public string WebSubmitHtmlElementName { get; set; } = string.Empty;
        public string WebDomainHtmlElementName { get; set; } = string.Empty;
        public string WebOTPHtmlElementName { get; set; } = string.Empty;
        public string CredentialConnectionID { get; set; } = string.Empty;
        public string CredentialConnectionGroup { get; set; } = string.Empty;
        public string CredentialDynamicValue { get; set; } = string.Empty;
        public string CredentialDynamicDescription { get; set; } = string.Empty;
        public string PersonalConnectionID { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other strings in this class, this one starts as null.
        /// </summary>
        public string PrivateVaultSearchString { get; set; }
    }

    /// <summary>
    /// The web login page settings shared by web, iLO and iDRAC entries.
    /// </summary>
    [Serializable]
    public class BaseWebConnection : IWebConnection
    {
        public string Url { get; set; } = string.Empty;
        public bool EnableWebBrowserExtension { get; set; }
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
        public string UserNameControlId { get; set; } = string.Empty;
        public string PasswordControlId { get; set; } = string.Empty;
        public string SubmitControlId { get; set; } = string.Empty;
        public string DomainControlId { get; set; } = string.Empty;
        public string OTPControlId { get; set; } = string.Empty;
        public string CustomJavaScript { get; set; } = string.Empty;
        public WebCustomAutoFillHtmlItem[] CustomAutoFillHtmlItems { get; set; } = new WebCustomAutoFillHtmlItem[0];
    }

    [Serializable]
    public class WebConnection : BaseWebConnection
    {
        /// <summary>
        /// Web entries add URL matching by regular expression to the shared settings.
        /// </summary>
        public bool UseRegularExpression { get; set; }
        public string RegularExpression { get; set; } = string.Empty;
        public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; }
    }

    /// <summary>
    /// Adds nothing to the shared settings. A distinct type per kind lets Connection keep its iLO
    /// part apart from its iDRAC and web parts.
    /// </summary>
    [Serializable]
    public class ILOConnection : BaseWebConnection
    {
    }

    [Serializable]
    public class IDracConnection : BaseWebConnection
    {
    }

    [Serializable]
    public class DocumentConnection
    {
        public DocumentConnectionType DocumentType { get; set; }
        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class ConnectionEvents
    {
        public string BeforeConnectionPromptMessage { get; set; }
        public string BeforeConnectionPassCode { get; set; }
    }

    [Serializable]
    public class GroupDetails
    {
        public GroupConnectionType GroupType { get; set; }
        public string ConnectionSubType { get; set; }
        public bool AllowAddEntryInGroup { get; set; }
        public string Host { get; set; } = string.Empty;
        public string IP { get; set; } = string.Empty;
        /// <summary>
        /// HostUserName, HostPassword and HostDomain read and write these fields for folder
        /// entries.
        /// </summary>
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Domain { get; set; } = string.Empty;
    }

    [Serializable]
    public class JumpConnection
    {
        public JumpType JumpType { get; set; }
        public Guid ConnectionID { get; set; }
    }

    [Serializable]
    public class MetaInformation
    {
        public int ContactType { get; set; }
        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class ProxyTunnelConnection
    {
        public ProxyTunnelType ProxyType { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A PuTTY session: its SSH settings, used by the embedded terminal in sub-mode 2.
    /// </summary>
    [Serializable]
    public class PuttyConnection
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string PrivateKeyFile { get; set; }
    }

    [Serializable]
    public class SyncConnection
    {
        public int SyncType { get; set; }
        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class TemplateConnection
    {
        public bool UseInAdd { get; set; }
    }

    [Serializable]
    public class ToolsConnection
    {
        /// <summary>
        /// This is an int, not the ConnectionType enum used by Connection.
        /// </summary>
        public int ConnectionType { get; set; }
        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class VPNConnection
    {
        public int Application { get; set; }
        public string ApplicationSubType { get; set; }
    }

    /// <summary>
    /// A private key and how to use it.
    /// </summary>
    public class DataPrivateKey
    {
        public PrivateKeyType PrivateKeyType { get; set; }
        public string PrivateKeyFileName { get; set; }
        public string PrivateKeyData { get; set; }
        public string PrivateKeyPassPhrase { get; set; }
        public bool PrivateKeyPromptForPassPhrase { get; set; }
        public string PrivateKeyOverrideUsername { get; set; }
        public string PrivateKeyOverridePassword { get; set; }
        /// <summary>
        /// Not filled by CredentialsConnection.ToPrivateKey.
        /// </summary>
        public string PrivateKeyConnectionID { get; set; }
    }

    /// <summary>
    /// Credentials resolved for a use.
    /// </summary>
    public class CredentialModeInfo
    {
        public CredentialSourceMode CredentialSource { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string CredentialConnectionID { get; set; }
        public string CredentialConnectionGroup { get; set; }
        public string CredentialDynamicValue { get; set; }
        public string CredentialDynamicDescription { get; set; }
    }
}
