/*
 * Describes the Server folder type; the base receives its name, enum value and image name.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupServerConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupServerConnectionTypeDescriptor()
            : base("Server", GroupConnectionType.Server, SvgNames.Server)
        {
        }
    }
}
