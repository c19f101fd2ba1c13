namespace Client.Views.Controls
{
    /// <summary>
    /// The tag of a folder row of the tree: the folder path.
    /// </summary>
    public class StringTag
    {
        public StringTag(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only: set once by the constructor.
        /// </summary>
        public string Value { get; }
    }

    /// <summary>
    /// The tag of a special row of the tree (the root).
    /// </summary>
    public class IntTag
    {
        public IntTag(int value)
        {
            Value = value;
        }

        /// <summary>
        /// Read-only: set once by the constructor.
        /// </summary>
        public int Value { get; }
    }
}
