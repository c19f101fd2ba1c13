namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes a VPN type.
    /// </summary>
    public abstract class VPNTypeDescriptor : BaseConnectionTypeDescriptor<int>
    {
        protected VPNTypeDescriptor(string name, int application, string svgName)
            : base(name, application, svgName)
        {
        }

        /// <summary>
        /// Reads the base ConnectionType under the VPN name. ApplicationSubType does the same for
        /// SubType.
        /// </summary>
        public int Application => ConnectionType;

        public string ApplicationSubType => SubType;

        /// <summary>
        /// This stays false unless a derived descriptor sets it.
        /// </summary>
        public bool IsEmbeddedOnly { get; protected set; }
    }

    /// <summary>
    /// A web login template of the data entries.
    /// </summary>
    public class DataEntryTemplate
    {
        public string Name { get; set; }

        public string Group { get; set; }

        public Core.Graphics.IImage Image { get; set; }
    }
}
