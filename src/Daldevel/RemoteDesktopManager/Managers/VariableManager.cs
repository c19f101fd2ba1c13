using System;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Replaces the $VARIABLE$ of an entry's fields: $NAME$, $HOST$ (the entry's host, else its folder's), $USERNAME$,
    /// $PASSWORD$, $DOMAIN$, and $COMPANY_NAME$ for the folder types that give a variable prefix.
    /// </summary>
    public static class VariableManager
    {
        /// <summary>
        /// The name is letters, digits and underscores between two dollar signs. "$host$" also
        /// matches, because the name is upper-cased before lookup.
        /// </summary>
        private static readonly Regex variablePattern = new Regex(@"\$([A-Za-z0-9_]+)\$");

        public static string ReplaceVariables(string text, Connection connection)
        {
            if (string.IsNullOrEmpty(text) || connection == null)
            {
                return text;
            }

            // Unknown names and null values leave the match as written; for example, "$FOO$" stays
            // in the text. An empty value removes it.
            return variablePattern.Replace(text, match => GetValue(match.Groups[1].Value.ToUpperInvariant(), connection) ?? match.Value);
        }

        /// <summary>
        /// Expands the environment variables and the home folder (~) of a path.
        /// </summary>
        public static string ExpandVariables(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            text = Environment.ExpandEnvironmentVariables(text);
            // Only a leading "~/" is expanded, and the slash is kept: "~/x" becomes the home
            // folder followed by "/x". A lone "~" is left as is.
            return text.StartsWith("~/") ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + text.Substring(1) : text;
        }

        /// <summary>
        /// The entry with the variables of its URLs replaced (on a copy when asked).
        /// </summary>
        public static Connection ApplyVariables(bool createCopy, bool keepChildren, Connection connection)
        {
            // Values are read from the given entry. Without a copy, the given entry itself is
            // changed.
            var result = createCopy ? connection.Clone(true, keepChildren) : connection;
            result.Web.Url = ReplaceVariables(result.Web.Url, connection);
            result.DataEntry.Url = ReplaceVariables(result.DataEntry.Url, connection);
            result.ILO.Url = ReplaceVariables(result.ILO.Url, connection);
            result.IDrac.Url = ReplaceVariables(result.IDrac.Url, connection);
            return result;
        }

        private static string GetValue(string name, Connection connection)
        {
            switch (name)
            {
                case "NAME":
                    return connection.Name;
                case "HOST":
                    // An entry without its own host takes the nearest folder's host. With neither,
                    // $HOST$ stays in the text.
                    return !string.IsNullOrEmpty(connection.Terminal.Host) ? connection.Terminal.Host : FindFolder(connection, f => !string.IsNullOrEmpty(f.GroupDetails.Host))?.GroupDetails.Host;
                case "USERNAME":
                    return connection.HostUserName;
                case "PASSWORD":
                    return connection.HostPassword;
                case "DOMAIN":
                    return connection.HostDomain;
            }

            // A descriptor with prefix COMPANY answers $COMPANY_NAME$ with the name of the nearest
            // folder of its type.
            var descriptor = GroupConnectionTypeManager.Descriptors.FirstOrDefault(d => d.VariablePrefix != null && name == d.VariablePrefix + "_NAME");
            return descriptor == null ? null : FindFolder(connection, f => f.GroupDetails.GroupType == descriptor.ConnectionType)?.Name;
        }

        /// <summary>
        /// The nearest folder entry above the entry (or the entry itself for a folder) that matches.
        /// </summary>
        private static Connection FindFolder(Connection connection, Func<Connection, bool> match)
        {
            var group = connection.GroupMain;
            while (!string.IsNullOrEmpty(group))
            {
                // A folder the store does not find still counts when it is the entry itself, that
                // is, a folder entry whose GroupMain is this path.
                var folder = (connection.IsPrivate ? PrivateConnectionService.FindConnectionGroup(group, true) : ConnectionService.FindConnectionGroup(group, true))
                    ?? (connection.ConnectionType == ConnectionType.Group && connection.GroupMain == group ? connection : null);
                if (folder != null && match(folder))
                {
                    return folder;
                }

                // Moves up to the parent path on each pass, and stops when it is empty.
                group = FileService.GetDirectoryName(group);
            }

            return null;
        }
    }
}
