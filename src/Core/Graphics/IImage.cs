namespace Core.Graphics
{
    /// <summary>
    /// An image of the application (entry icons, resources).
    /// </summary>
    public interface IImage
    {
        /// <summary>
        /// Exposes the image as a GDK pixbuf so GTK widgets can draw it.
        /// </summary>
        Gdk.Pixbuf ToPixbuf();
    }
}
