/*
 * Registers the duplicate entry report in the security category with a fixed report ID and the
 * duplicate icon. GetData gathers every cached connection that is not a group, sorted by expanded
 * name and then by main group. Generate returns null, so the base Execute reports failure and
 * opens no viewer.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Forms;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class DuplicateEntryReportDescriptor : ReportDescriptor
	{
		public DuplicateEntryReportDescriptor()
		{
			ReportID = new Guid("{D60DF2E0-51B7-4A5A-B7DC-76743A53FF3A}");
			ReportType = ReportType.DuplicateEntry;
			Name = BusinessResources.ReportType_DuplicateEntry;
			SvgName = SvgNames.Duplicate;
			Category = ReportCategory.Security;
		}

        public DuplicateEntryReportComparisonType ComparisonType { get; set; }
		
        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            return null;
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return ConnectionService.ConnectionsCache.Where(connection => !ConnectionDefinitionService.IsGroupType(connection, false)).OrderBy(connection => connection.NameExpanded).ThenBy(connection => connection.GroupMain).ToList();
        }
	}
}
