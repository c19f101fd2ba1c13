/*
 * Describes RTF documents, marked deprecated and supported only as embedded content, not as
 * external files. They fall under the Document category rather than Text despite sharing the text
 * icon, and default to .rtf.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TextRtfDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextRtfDocumentTypeDescriptor() : base(BusinessResources.DocumentConnectionType_Text, DocumentConnectionType.TextRtf, SvgNames.Text)
        {
            SupportExternal = false;
            SupportEmbedded = true;
            Filter = FilterConsts.RTF_FILTER;
            IsDeprecated = true;
        }

        public override DocumentTypeCategory Category => DocumentTypeCategory.Document;

        public override string DefaultExtension => ".rtf";
    }
}
