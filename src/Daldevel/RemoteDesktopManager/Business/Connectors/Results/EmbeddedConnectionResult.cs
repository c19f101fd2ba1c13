namespace Daldevel.RemoteDesktopManager.Business.Connectors.Results
{
    /// <summary>
    /// What a connector hands to the view of an embedded session.
    /// </summary>
    public class EmbeddedConnectionResult
    {
        /// <summary>
        /// The connection is fixed at construction; the result carries no other state.
        /// </summary>
        public EmbeddedConnectionResult(Connection connection)
        {
            Connection = connection;
        }

        public Connection Connection { get; }
    }
}
