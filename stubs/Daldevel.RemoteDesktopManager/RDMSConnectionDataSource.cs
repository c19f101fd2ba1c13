// Stand-in: the maker's server data source (Remote Desktop Manager Server) cannot be had. This type only lets
// the client's code ask whether the current data source is one; the local data source never is.
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class RDMSConnectionDataSource : ConnectionDataSource
    {
        public RDMSServerInfo ServerInfo { get; } = new RDMSServerInfo();

        public bool SupportPAM => false;

        public override Connection[] GetConnections()
        {
            return new Connection[0];
        }
    }

    public class RDMSServerInfo
    {
        public bool PamEnabled => false;
    }
}
