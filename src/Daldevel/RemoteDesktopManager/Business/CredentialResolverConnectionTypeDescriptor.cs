/*
 * Specializes the base descriptor for credential types, whose kind value is a
 * CredentialResolverConnectionType, and makes each descriptor a factory for its resolver. The
 * virtual clipboard and HTML hooks default to doing nothing, returning null or an empty string, so
 * a subclass overrides only those it supports. HtmlExportParameters carries the export options.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a credential type and how its credentials are resolved.
    /// </summary>
    public abstract class CredentialResolverConnectionTypeDescriptor : BaseConnectionTypeDescriptor<CredentialResolverConnectionType>
    {
        protected CredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType credentialType, string svgName)
            : base(name, credentialType, svgName)
        {
        }

        public static CredentialResolverConnectionType ToCredentialResolverConnectionType(object typeValue)
        {
            // Unboxes TypeValue. It throws InvalidCastException when the object is not this enum,
            // and NullReferenceException when it is null.
            return (CredentialResolverConnectionType)typeValue;
        }

        public abstract CredentialResolver CreateResolver(CredentialsConnection credentialsConnection);

        public virtual void ExecuteCustomClipboard(Connection connection, int index)
        {
        }

        public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters)
        {
            // Returns an empty string by default, unlike the clipboard hooks, which return null.
            return string.Empty;
        }

        public virtual string GetCustomClipboardSvgName(Connection connection, int index)
        {
            return null;
        }

        public virtual string GetCustomClipboardText(Connection connection, int index)
        {
            return null;
        }
    }

    /// <summary>
    /// What an HTML export includes.
    /// </summary>
    public class HtmlExportParameters
    {
        public bool IncludePasswords { get; set; }
    }
}
