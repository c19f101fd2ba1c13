namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A Microsoft Office document, opened by its external application.
    /// </summary>
    public abstract class OfficeDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        protected OfficeDocumentTypeDescriptor(string name, DocumentConnectionType documentType, string svgName)
            : base(name, documentType, svgName)
        {
            // Set for every subclass, so all Office documents can be opened in their external
            // application.
            SupportExternal = true;
        }
    }
}
