/*
 * Exposes the entry list, the data source, and the entry lookups and factories as static members.
 * Each member forwards straight to ConnectionService and holds no state of its own, so results,
 * nulls and errors are whatever ConnectionService gives.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionManager
    {
        public static Connection[] Connections => ConnectionService.Connections;

        public static ConnectionDataSource DataSource => ConnectionService.DataSource;

        public static bool IsReady => ConnectionService.IsReady;

        public static Connection CreateConnectionInstance(ConnectionType connectionType, bool isPrivate) => ConnectionService.CreateConnectionInstance(connectionType, isPrivate);

        public static Connection CreateVirtualGroupConnection(string groupName) => ConnectionService.CreateVirtualGroupConnection(groupName);

        public static Connection FindConnection(Guid id) => ConnectionService.FindConnection(id);

        public static Connection FindConnection(string id) => ConnectionService.FindConnection(id);

        public static Connection FindConnectionGroup(string groupName, bool allowNull) => ConnectionService.FindConnectionGroup(groupName, allowNull);

        public static Connection GetVirtualGroupConnection(string groupName) => ConnectionService.GetVirtualGroupConnection(groupName);

        public static bool IsExcludedType(IConnectionTypeDescriptor descriptor) => ConnectionService.IsExcludedType(descriptor);

        public static bool RefreshConnections() => ConnectionService.RefreshConnections();
    }
}
