using System;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The images of the entries: one per entry type (blank placeholders), or the entry's own image.
    /// </summary>
    public static class ImageManager
    {
        public static IImage ApplicationLarge => BitmapWrapper.Blank(nameof(ApplicationLarge), 32);

        public static int GetImageIndex(Connection connection)
        {
            // The kind's enum value, or -1 without an entry, giving e.g. placeholder "Large-1".
            return connection == null ? -1 : (int)connection.ConnectionType;
        }

        public static IImage GetSmallImage(int index)
        {
            return BitmapWrapper.Blank("Small" + index, 16);
        }

        public static IImage GetLargeImage(Connection connection)
        {
            // The entry's own image wins when it holds bytes.
            if (connection?.Image != null && connection.Image.Length > 0)
            {
                return CreateImage(connection.Image, 32);
            }

            return BitmapWrapper.Blank("Large" + GetImageIndex(connection), 32);
        }

        /// <summary>
        /// Reads an image (PNG, JPEG...) and scales it to a square of the given size.
        /// </summary>
        public static IImage CreateImage(byte[] bytes, int size)
        {
            using (var pixbuf = new Pixbuf(bytes))
            {
                // Non-square images are stretched to size by size. The source pixbuf is disposed
                // on leaving, and the wrapper keeps the scaled copy.
                return new BitmapWrapper(pixbuf.ScaleSimple(size, size, InterpType.Bilinear));
            }
        }

        public static byte[] GetImageBytes(IImage image)
        {
            // Always PNG; null when there is no image.
            return image?.ToPixbuf()?.SaveToBuffer("png");
        }
    }
}
