/*
 * Describes a deprecated document type built on OfficeDocumentTypeDescriptor. It is named with a
 * literal string rather than a resource string and uses WORD_FILTER.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WordDocumentTypeDescriptor : OfficeDocumentTypeDescriptor
    {
        public WordDocumentTypeDescriptor() : base("Microsoft Word", DocumentConnectionType.DocWord, SvgNames.Word)
        {
            Filter = FilterConsts.WORD_FILTER;
            IsDeprecated = true;
        }
    }
}
