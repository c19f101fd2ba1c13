using System;
using System.Linq;
using System.Reflection;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections
{
    public static class SettingsViewFactories
    {
        public static SettingsViewFactory SettingsView { get; } = new SettingsViewFactory();
    }

    /// <summary>
    /// Builds the settings view marked as the editor of a type descriptor.
    /// </summary>
    public class SettingsViewFactory
    {
        /// <summary>
        /// The view for the descriptor, built with the entry; null when no view edits that type.
        /// </summary>
        public Widget Create(IConnectionTypeDescriptor descriptor, Connection connection)
        {
            if (descriptor == null)
            {
                return null;
            }

            // Every call scans all types of the executing assembly. Only the exact descriptor type
            // matches, never a subclass. If several views claim the same descriptor, the first one
            // found wins.
            var viewType = Assembly.GetExecutingAssembly().GetTypes()
                .FirstOrDefault(t => t.GetCustomAttributes<EditorForTypeDescriptorAttribute>().Any(a => a.DescriptorType == descriptor.GetType()));
            // The matched view must have a public constructor that accepts a Connection, otherwise
            // Activator.CreateInstance throws.
            return viewType == null ? null : (Widget)Activator.CreateInstance(viewType, connection);
        }
    }
}
