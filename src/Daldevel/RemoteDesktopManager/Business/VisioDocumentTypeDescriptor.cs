/*
 * Describes the document type using VISIO_FILTER as a deprecated, embeddable type with a .vsdx
 * default extension. External support and category are left to the base class.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    public class VisioDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public VisioDocumentTypeDescriptor() : base(BusinessResources.DocumentConnectionType_Visio, DocumentConnectionType.DocVisio, SvgNames.Visio)
        {
            SupportEmbedded = true;
            Filter = FilterConsts.VISIO_FILTER;
            IsDeprecated = true;
        }

        public override string DefaultExtension => ".vsdx";
    }
}
