/*
 * Describes the Workstation folder type, passing its name, enum value and image name to the shared
 * base.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupWorkstationConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupWorkstationConnectionTypeDescriptor()
            : base("Workstation", GroupConnectionType.Workstation, SvgNames.Workstation)
        {
        }
    }
}
