/*
 * Defines the company group type. The base constructor receives the localized company caption, the
 * Company group type and the company icon, and the overrides report the company variable mode with
 * the COMPANY variable prefix.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// Summary description for GroupCompanyConnectionTypeDescriptor.
	/// </summary>
	public class GroupCompanyConnectionTypeDescriptor : GroupConnectionTypeDescriptor
	{
		public GroupCompanyConnectionTypeDescriptor()
			: base(BusinessResources.GroupConnectionType_Company, GroupConnectionType.Company, SvgNames.Company)
		{
		}

		public override VariableMode VariableMode
		{
			get
			{
				return VariableMode.Company;
			}
		}

		public override string VariablePrefix
		{
			get
			{
                return "COMPANY";
            }
        }
    }
}
