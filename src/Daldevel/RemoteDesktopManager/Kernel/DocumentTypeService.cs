using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class DocumentTypeService
    {
        /// <summary>
        /// Created once with the class and shared, in the order plain text, RTF, Visio, Word.
        /// </summary>
        public static DocumentTypeDescriptor[] Descriptors { get; } =
        {
            new TextPlainDocumentTypeDescriptor(),
            new TextRtfDocumentTypeDescriptor(),
            new VisioDocumentTypeDescriptor(),
            new WordDocumentTypeDescriptor()
        };
    }
}
