using System;
using Daldevel.RemoteDesktopManager.Business;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// The link that answers a browser extension over HTTP on localhost.
    /// </summary>
    public interface IHttpBrowserLinker
    {
        bool Start();

        void Stop();

        void AddConnection(Connection connection);

        Connection FindConnection(Guid connectionID);

        string[] GetUrlData(string url);
    }
}
