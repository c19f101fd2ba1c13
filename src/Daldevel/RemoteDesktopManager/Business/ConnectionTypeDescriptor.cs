/*
 * Specializes the base descriptor for session types, whose kind value is a ConnectionType, and
 * adds a category and optional variants. SubTemplateDescriptor is a plain settable record
 * describing one variant.
 */
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a session type.
    /// </summary>
    public abstract class ConnectionTypeDescriptor : BaseConnectionTypeDescriptor<ConnectionType>
    {
        protected ConnectionTypeDescriptor(string name, ConnectionType connectionType, ConnectionCategory connectionCategory, string svgName)
            : base(name, connectionType, svgName)
        {
            ConnectionCategory = connectionCategory;
        }

        public ConnectionCategory ConnectionCategory { get; }

        /// <summary>
        /// Null unless a subclass sets it.
        /// </summary>
        public SubTemplateDescriptor[] SubTemplateDescriptors { get; protected set; }

        /// <summary>
        /// Returns the base icon looked up by SvgName, read anew on each call.
        /// </summary>
        public IImage GetLargeImage()
        {
            return DefaultLargeImage;
        }
    }

    /// <summary>
    /// A variant of a session type.
    /// </summary>
    public class SubTemplateDescriptor
    {
        public string SubTemplateID { get; set; }

        public string Name { get; set; }

        public bool IsDeprecated { get; set; }
    }
}
