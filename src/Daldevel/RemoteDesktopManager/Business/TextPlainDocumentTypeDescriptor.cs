/*
 * Describes plain-text documents. The type is usable both as external files and as embedded
 * content, is filtered with the text file filter, belongs to the Text category and defaults to a
 * .txt extension.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TextPlainDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public TextPlainDocumentTypeDescriptor() : base(BusinessResources.DocumentConnectionType_TextPlain, DocumentConnectionType.TextPlain, SvgNames.Text)
        {
            SupportExternal = true;
            SupportEmbedded = true;
            Filter = FilterConsts.TEXT_FILE_FILTER;
        }

        public override DocumentTypeCategory Category => DocumentTypeCategory.Text;

        public override string DefaultExtension => ".txt";
    }
}
