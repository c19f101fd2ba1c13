/*
 * Chooses and builds the settings window for an entry from its ConnectionType, and finds the type
 * descriptor that is handed to that window. The two-argument GetEditor looks up the descriptor
 * itself and uses the defaults: the General page is shown and the type cannot be changed.
 */
using System.Linq;
using Client.Windows;
using Client.Windows.Select;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The settings window of an entry, by its kind.
    /// </summary>
    public static class ConnectionEditorManager
    {
        public static BaseConnectionSettingsWindow GetEditor(Connection connection, IConnectionTypeDescriptor typeDescriptor, bool isNew, bool showGeneral = true, bool canChangeType = false)
        {
            // Group, Credential, DataEntry, Document and Root each get their own window; every
            // other type, including the session kinds, falls to the generic
            // ConnectionSettingsWindow.
            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return new ConnectionGroupSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                case ConnectionType.Credential:
                    return new ConnectionCredentialsSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                case ConnectionType.DataEntry:
                    return new ConnectionDataEntrySettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                case ConnectionType.Document:
                    return new ConnectionDocumentSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                case ConnectionType.Root:
                    return new ConnectionRootSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
                default:
                    return new ConnectionSettingsWindow(connection, typeDescriptor, isNew, showGeneral, canChangeType);
            }
        }

        public static BaseConnectionSettingsWindow GetEditor(Connection connection, bool isNew)
        {
            return GetEditor(connection, FindDescriptor(connection), isNew);
        }

        /// <summary>
        /// The type descriptor of an entry (null for the root).
        /// </summary>
        public static IConnectionTypeDescriptor FindDescriptor(Connection connection)
        {
            // The descriptor list is fetched before the switch, although the Root and Credential
            // cases do not use it.
            var descriptors = TypeDescriptorSelectionWindow.GetDescriptors(connection.ConnectionType);
            switch (connection.ConnectionType)
            {
                case ConnectionType.Root:
                    // A root entry has no descriptor, so its editor receives null.
                    return null;
                case ConnectionType.Credential:
                    // Credential descriptors come from CredentialTypeManager and are matched on
                    // credential type and sub type.
                    return CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
                case ConnectionType.Group:
                    return descriptors.FirstOrDefault(d => Equals(d.TypeValue, connection.GroupDetails.GroupType));
                case ConnectionType.Document:
                    return descriptors.FirstOrDefault(d => Equals(d.TypeValue, connection.Document.DocumentType));
                case ConnectionType.DataEntry:
                    // The first descriptor in list order whose value equals any of the entry's
                    // data entry types wins, so the order of the entry's own types does not
                    // decide; when none matches, the result is null.
                    return descriptors.FirstOrDefault(d => connection.DataEntry.ConnectionTypes.Any(t => Equals(d.TypeValue, t.DataEntryConnectionType)));
                default:
                    return descriptors.FirstOrDefault(d => Equals(d.TypeValue, connection.ConnectionType));
            }
        }
    }
}
