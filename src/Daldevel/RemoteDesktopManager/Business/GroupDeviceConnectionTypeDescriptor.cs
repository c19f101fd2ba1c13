/*
 * Describes the Device folder type, handing its display name, enum value and image name to the
 * base.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupDeviceConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDeviceConnectionTypeDescriptor()
            : base("Device", GroupConnectionType.Device, SvgNames.Device)
        {
        }
    }
}
