namespace Client.Utils
{
    /// <summary>
    /// The string helpers, as the client's views name them (Utils.StringUtils inside the Client namespace).
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Fully qualified, because inside this class "StringUtils" would name this class itself.
        /// </summary>
        public static string NullToEmpty(string value) => Daldevel.Utils.StringUtils.NullToEmpty(value);
    }
}
