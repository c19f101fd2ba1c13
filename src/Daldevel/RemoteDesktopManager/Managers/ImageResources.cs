/*
 * Gives the application's images as blank placeholders, each named after its property and sized 16
 * for the Small names and 32 for the Large ones. No image is cached here: every read of a property
 * calls BitmapWrapper.Blank again, so callers that need the same object twice should keep the
 * result themselves.
 */
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The images of the application: blank placeholders of the right size (16 small, 32 large).
    /// </summary>
    public static class ImageResources
    {
        /// <summary>
        /// The nameof argument ties the placeholder's name to the property name, so renaming a
        /// property also renames the image it asks for.
        /// </summary>
        public static BitmapWrapper NavAllSmall => BitmapWrapper.Blank(nameof(NavAllSmall), 16);
        public static BitmapWrapper NavCategorySmall => BitmapWrapper.Blank(nameof(NavCategorySmall), 16);
        public static BitmapWrapper NavContactSmall => BitmapWrapper.Blank(nameof(NavContactSmall), 16);
        public static BitmapWrapper NavCredentialsSmall => BitmapWrapper.Blank(nameof(NavCredentialsSmall), 16);
        public static BitmapWrapper NavDataEntrySmall => BitmapWrapper.Blank(nameof(NavDataEntrySmall), 16);
        public static BitmapWrapper NavDocumentSmall => BitmapWrapper.Blank(nameof(NavDocumentSmall), 16);
        public static BitmapWrapper NavGroupSmall => BitmapWrapper.Blank(nameof(NavGroupSmall), 16);
        public static BitmapWrapper NavSessionSmall => BitmapWrapper.Blank(nameof(NavSessionSmall), 16);
        public static BitmapWrapper NavSessionToolSmall => BitmapWrapper.Blank(nameof(NavSessionToolSmall), 16);
        public static BitmapWrapper NavSyncSmall => BitmapWrapper.Blank(nameof(NavSyncSmall), 16);
        public static BitmapWrapper NavTemplateSmall => BitmapWrapper.Blank(nameof(NavTemplateSmall), 16);
        public static BitmapWrapper NavVPNSmall => BitmapWrapper.Blank(nameof(NavVPNSmall), 16);
        /// <summary>
        /// The lock image is the one resource offered in both sizes, 32 here and 16 on the next
        /// line.
        /// </summary>
        public static BitmapWrapper RibbonLockLarge => BitmapWrapper.Blank(nameof(RibbonLockLarge), 32);
        public static BitmapWrapper RibbonLockSmall => BitmapWrapper.Blank(nameof(RibbonLockSmall), 16);
        public static BitmapWrapper RibbonViewPasswordSmall => BitmapWrapper.Blank(nameof(RibbonViewPasswordSmall), 16);
        public static BitmapWrapper RibbonViewSmall => BitmapWrapper.Blank(nameof(RibbonViewSmall), 16);
        public static BitmapWrapper StatusConnectedSmall => BitmapWrapper.Blank(nameof(StatusConnectedSmall), 16);

        /// <summary>
        /// Builds the name by prefixing "Svg" to the given name and always uses the large size; for
        /// example, "Server" gives a 32-pixel blank named "SvgServer".
        /// </summary>
        public static BitmapWrapper GetSvgLargeImage(string svgName)
        {
            return BitmapWrapper.Blank("Svg" + svgName, 32);
        }
    }
}
