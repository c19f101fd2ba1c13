/*
 * Each filter is a label and its patterns separated by '|', with several patterns joined by ';'.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// File chooser filters of the document types.
    /// </summary>
    public static class FilterConsts
    {
        public const string RTF_FILTER = "Rich text (*.rtf)|*.rtf";
        public const string TEXT_FILE_FILTER = "Text files (*.txt)|*.txt";
        public const string VISIO_FILTER = "Visio documents (*.vsd;*.vsdx)|*.vsd;*.vsdx";
        public const string WORD_FILTER = "Word documents (*.doc;*.docx)|*.doc;*.docx";
    }
}
