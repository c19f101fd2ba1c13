using System;
using System.Runtime.InteropServices;
using Gdk;
using Cairo;

namespace Client.Utils
{
    /// <summary>
    /// Provides utilities for working with <see cref="ImageSurface"/>.
    /// </summary>
    public static class ImageSurfaceUtils
    {
        /// <summary>
        /// Converts this ImageSurface to a Pixbuf.
        /// </summary>
        public static Pixbuf ToPixbuf(this ImageSurface surface, int x, int y, int width, int height)
        {
            // Copies the given rectangle of the surface into a new pixbuf. x, y, width and height
            // are in surface coordinates.
            return new Pixbuf(gdk_pixbuf_get_from_surface(surface.Handle, x, y, width, height));
        }

        /// <summary>
        /// Binds straight to the GTK 3 GDK shared library by its Linux soname.
        /// </summary>
        [DllImport("libgdk-3.so.0")]
        private static extern IntPtr gdk_pixbuf_get_from_surface(IntPtr surface, int x, int y, int width, int height);
    }
}
