/*
 * Builds an HTML report showing, for each credential entry, which connections use it. GetData
 * returns the entries from ConnectionService.Credentials sorted by folder then name. Generate
 * casts them back and writes a separate table for each credential. Each table's single header cell
 * is the credential's full name, and its single cell holds a bullet list of the linked
 * connections' full names.
 */
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialEntryUsageReportDescriptor : ReportDescriptor
    {
        public CredentialEntryUsageReportDescriptor()
        {
            ReportID = new Guid("{9DD96F70-7940-4B4E-BFEA-F099AC37D5C5}");
            ReportType = ReportType.CredentialUsageReport;
            Name = BusinessResources.ReportType_CredentialEntryUsage;
            SvgName = SvgNames.Credentials;
            Category = ReportCategory.Inventory;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            if (data == null)
            {
                // Null data yields a null result rather than a ReportResult without HTML.
                return null;
            }

            List<Connection> connections = (List<Connection>)data;
            StringBuilder sb = new StringBuilder();
            ReportDescriptor.HtmlHeader(sb, title: Title, cssName: CssName, reportID: ReportID);

            HtmlH1(sb, Title, "Header" + ApplicationService.Descriptor.ApplicationTag);

            foreach (Connection connection in connections)
            {
                HtmlTableStart(sb);
                // The credential name is HTML-encoded before it goes into the header, as are the
                // linked names appended to the list items.
                HtmlTableHeader(sb, new [] { WebUtility.HtmlEncode(connection.NameFull) }, "HeaderRow");

                HtmlTableRowStart(sb);
                HtmlTableColumnStart(sb);

                HtmlUlStart(sb);
                // Looked up for each credential during rendering. A credential with no links still
                // gets its table, holding an empty list.
                var linkedConnections = ConnectionService.FindLinkedConnections(connection);
                foreach (var linkedConnection in linkedConnections)
                {
                    HtmlLiStart(sb);
                    sb.AppendLine(WebUtility.HtmlEncode(linkedConnection.LinkedConnection.NameFull));
                    HtmlLiEnd(sb);
                }
                HtmlUlEnd(sb);

                HtmlTableColumnEnd(sb);
                HtmlTableRowEnd(sb);

                HtmlTableEnd(sb);
            }

            HtmlFooter(sb);

            return new ReportResult(this, sb.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return ConnectionService.Credentials.OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
