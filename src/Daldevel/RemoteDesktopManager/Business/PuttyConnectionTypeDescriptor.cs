/*
 * Describes the PuTTY entry type in the Terminal category, setting its keywords once the base
 * constructor has run.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public PuttyConnectionTypeDescriptor()
            : base("PuTTY", ConnectionType.Putty, ConnectionCategory.Terminal, SvgNames.Terminal)
        {
            Keywords = "PuTTY SSH";
        }
    }
}
