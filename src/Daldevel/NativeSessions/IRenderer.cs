namespace Daldevel.NativeSessions
{
    /// <summary>
    /// Draws the screen of a native (graphical) session.
    /// </summary>
    public interface IRenderer
    {
        /// <summary>
        /// The pixels this renderer draws the session screen from.
        /// </summary>
        IMemoryBuffer MemoryBuffer { get; }

        float Zoom { get; set; }
    }

    /// <summary>
    /// The pixels of a session's screen.
    /// </summary>
    public interface IMemoryBuffer
    {
    }
}
