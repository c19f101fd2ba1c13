using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.ServicesCore.Services
{
    public static class GroupConnectionService
    {
        /// <summary>
        /// The folders of the entries, parents first: the folder entries, and (includeVirtualGroups) a virtual
        /// folder entry for each folder that the entries name, or that holds one of those, but that has no folder entry.
        /// </summary>
        public static Connection[] GetConnectionGroupList(Connection[] connections, bool includeSubConnections, bool includeVirtualGroups)
        {
            // Flattens one level only: direct children are added, but their own children are not.
            var entries = includeSubConnections ? connections.SelectMany(c => new[] { c }.Concat(c.Children)).ToArray() : connections;
            var groups = entries.Where(c => c.ConnectionType == ConnectionType.Group).ToList();

            if (includeVirtualGroups)
            {
                // Seeded with the real folders so that none of them gets a virtual twin. Case is
                // ignored, so "A\B" and "a\b" are one folder.
                var known = new HashSet<string>(groups.Select(g => g.GroupMain), StringComparer.OrdinalIgnoreCase);
                foreach (var path in entries.Where(c => c.ConnectionType != ConnectionType.Group).Select(c => c.GroupMain).Where(g => !string.IsNullOrEmpty(g)))
                {
                    // Walks up to the root: "A\B\C" yields "A\B\C", then "A\B", then "A". The walk
                    // goes on past folders that are already known.
                    for (var folder = path; !string.IsNullOrEmpty(folder); folder = Kernel.FileService.GetDirectoryName(folder))
                    {
                        if (known.Add(folder))
                        {
                            groups.Add(ConnectionVault.CreateVirtualGroupConnection(folder));
                        }
                    }
                }
            }

            // Sorts by depth (backslash count) first, then by name, so a folder always comes
            // before its subfolders: "A" (0) before "A\B" (1).
            return groups.OrderBy(g => g.GroupMain.Count(c => c == '\\')).ThenBy(g => g.GroupMain, StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
