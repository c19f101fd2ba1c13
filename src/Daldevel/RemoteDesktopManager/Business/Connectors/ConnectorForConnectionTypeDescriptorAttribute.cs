using System;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Registers a connector for the entries of a type descriptor (and, when given, of a sub-mode only).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ConnectorForConnectionTypeDescriptorAttribute : Attribute
    {
        /// <summary>
        /// A negative subMode, the default -1, accepts every sub-mode.
        /// </summary>
        public ConnectorForConnectionTypeDescriptorAttribute(Type descriptorType, int subMode = -1)
        {
            DescriptorType = descriptorType;
            SubMode = subMode;
        }

        public Type DescriptorType { get; }

        public int SubMode { get; }

        public bool Matches(IConnectionTypeDescriptor descriptor, Connection connection)
        {
            // The descriptor's type must be exactly DescriptorType; a derived descriptor type does
            // not match. A null descriptor never matches.
            return descriptor?.GetType() == DescriptorType && (SubMode < 0 || SubMode == connection.SubMode);
        }
    }
}
