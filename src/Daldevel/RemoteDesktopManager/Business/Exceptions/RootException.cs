using System;

namespace Daldevel.RemoteDesktopManager.Business.Exceptions
{
    /// <summary>
    /// The root of the data source can't be had (the data source is not open).
    /// </summary>
    public class RootException : Exception
    {
        /// <summary>
        /// Keeps only the message; no inner exception is passed on.
        /// </summary>
        public RootException(string message) : base(message)
        {
        }
    }
}
