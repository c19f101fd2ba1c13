/*
 * Describes the Printer folder type by passing its name, enum value and image name to the base.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupPrinterConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupPrinterConnectionTypeDescriptor()
            : base("Printer", GroupConnectionType.Printer, SvgNames.Printer)
        {
        }
    }
}
