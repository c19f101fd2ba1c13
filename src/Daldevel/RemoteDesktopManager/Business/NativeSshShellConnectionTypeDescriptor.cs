/*
 * Describes the SSH Shell entry type in the Terminal category; its search keywords are set after
 * the base constructor has run.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSshShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSshShellConnectionTypeDescriptor()
            : base("SSH Shell", ConnectionType.SSHShell, ConnectionCategory.Terminal, SvgNames.Terminal)
        {
            Keywords = "SSH Terminal Shell";
        }
    }
}
