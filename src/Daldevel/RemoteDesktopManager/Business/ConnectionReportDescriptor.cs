/*
 * Lists every non-group entry in the connection cache as an HTML table of folder, linked name and
 * description. GetData excludes group-type entries, sorts by folder then name and returns a
 * List<Connection>. Generate casts that list back and renders one row per entry.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionReportDescriptor : ReportDescriptor
    {
        public ConnectionReportDescriptor()
        {
            ReportID = new Guid("{42B53A77-0076-4112-87DD-D284AD5F3F0B}");
            ReportType = ReportType.ConnectionReport;
            Name = BusinessResources.ReportType_Connection;
            Category = ReportCategory.Inventory;
            SvgName = SvgNames.Root;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // Unlike the expiration reports, null data produces a null result here rather than a
            // ReportResult with no HTML.
            if (data == null)
            {
                return null;
            }

            List<Connection> connections = (List<Connection>)data;
            StringBuilder sb = new StringBuilder();
            ReportDescriptor.HtmlHeader(sb, title: Title, cssName: CssName, reportID: ReportID);

            HtmlH1(sb, Title, "Header" + ApplicationService.Descriptor.ApplicationTag);

            HtmlTableStart(sb);
            HtmlTableHeader(sb, new[] { UIResources.lblFolder, UIResources.lblName, UIResources.lblDescription, }, "HeaderRow");

            foreach (Connection connection in connections)
            {
                HtmlTableRowStart(sb);
                HtmlTableColumn(sb, connection.GroupMain);
                // The name column is written through HtmlTableColumnURL with the connection
                // itself, not as a plain text cell.
                HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                HtmlTableColumn(sb, connection.Description);
                HtmlTableRowEnd(sb);
            }
            HtmlTableEnd(sb);

            HtmlFooter(sb);

            return new ReportResult(this, sb.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return ConnectionService.ConnectionsCache
                .Where(connection => !ConnectionDefinitionService.IsGroupType(connection, false))
                .OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
