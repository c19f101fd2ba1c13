/*
 * Wraps a GDK Pixbuf as an IImage and converts back to a Pixbuf implicitly. It also keeps a static
 * cache of transparent square images, one per name, each created on first request.
 */
using System.Collections.Generic;
using Gdk;

namespace Core.Graphics
{
    /// <summary>
    /// An image held as a GDK pixbuf.
    /// </summary>
    public class BitmapWrapper : IImage
    {
        private static readonly Dictionary<string, BitmapWrapper> blanks = new Dictionary<string, BitmapWrapper>();

        private readonly Pixbuf pixbuf;

        public BitmapWrapper(Pixbuf pixbuf)
        {
            this.pixbuf = pixbuf;
        }

        public Pixbuf ToPixbuf()
        {
            return pixbuf;
        }

        public static implicit operator Pixbuf(BitmapWrapper image)
        {
            // A null wrapper converts to a null Pixbuf instead of throwing.
            return image?.pixbuf;
        }

        /// <summary>
        /// A blank (transparent) placeholder of the given size, one per name.
        /// </summary>
        public static BitmapWrapper Blank(string name, int size)
        {
            // The lock guards the shared dictionary, so concurrent callers asking for the same
            // name get one image.
            lock (blanks)
            {
                // The size only counts on the first request for a name. A later call with the same
                // name but another size returns the cached image.
                if (!blanks.TryGetValue(name, out var image))
                {
                    var pixbuf = new Pixbuf(Colorspace.Rgb, true, 8, size, size);
                    // Fill(0) zeroes all four channels, and with alpha enabled this makes every
                    // pixel fully transparent.
                    pixbuf.Fill(0);
                    blanks[name] = image = new BitmapWrapper(pixbuf);
                }

                return image;
            }
        }
    }
}
