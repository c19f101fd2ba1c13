/*
 * Base for descriptors of document entry types, keyed by DocumentConnectionType. Subclasses set
 * the file filter and whether embedded or external opening is supported through the protected
 * setters, and may override the category and the default extension.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a document type.
    /// </summary>
    public abstract class DocumentTypeDescriptor : BaseConnectionTypeDescriptor<DocumentConnectionType>
    {
        protected DocumentTypeDescriptor(string name, DocumentConnectionType documentType, string svgName)
            : base(name, documentType, svgName)
        {
        }

        public string Filter { get; protected set; }

        public bool SupportEmbedded { get; protected set; }

        public bool SupportExternal { get; protected set; }

        public virtual DocumentTypeCategory Category => DocumentTypeCategory.Document;

        /// <summary>
        /// Empty rather than null unless a subclass overrides it.
        /// </summary>
        public virtual string DefaultExtension => string.Empty;
    }
}
