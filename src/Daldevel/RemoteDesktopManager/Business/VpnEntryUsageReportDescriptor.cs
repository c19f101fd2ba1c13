/*
 * Builds an HTML report that lists the connections linked to each VPN entry and to each existing
 * session usable as a VPN. GetData merges both sources into one list ordered by main group, then
 * expanded name. Generate renders one table per VPN, each with a header row for the VPN and a
 * single cell holding a bulleted list of its linked connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VPNEntryUsageReportDescriptor : ReportDescriptor
    {
        public VPNEntryUsageReportDescriptor()
        {
            ReportID = new Guid("{DCB8FA7F-92E0-437E-85F2-8D80F21A683B}");
            ReportType = ReportType.VPNEntryUsage;
            Name = BusinessResources.ReportType_VPNEntryUsage;
            SvgName = SvgNames.VPN;
            Category = ReportCategory.Security;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // Returning null makes the base Execute stop without opening a viewer.
            if (data == null)
            {
                return null;
            }

            StringBuilder content = new StringBuilder();
            // The cast depends on GetData returning a List<Connection>.
            List<Connection> connections = (List<Connection>)data;

            HtmlHeader(content, Title, CssName, ReportID);
            HtmlH1(content, Title, "Header" + ApplicationService.Descriptor.ApplicationTag);

            foreach (Connection vpn in connections)
            {
                HtmlTableStart(content);
                // Names are HTML-encoded here because the table helpers insert values unchanged.
                // An empty name is dropped by HtmlTableHeader, leaving a header row with no cell.
                HtmlTableHeader(content, new[] { WebUtility.HtmlEncode(vpn.NameFull) }, "HeaderRow");

                HtmlTableRowStart(content);
                HtmlTableColumnStart(content);

                HtmlUlStart(content);
                foreach (Connection connection in ConnectionService.FindVPNLinkedConnections(vpn))
                {
                    HtmlLiStart(content);
                    content.AppendLine(WebUtility.HtmlEncode(connection.NameFull));
                    HtmlLiEnd(content);
                }
                HtmlUlEnd(content);

                HtmlTableColumnEnd(content);
                HtmlTableRowEnd(content);
                HtmlTableEnd(content);
            }

            HtmlFooter(content);

            return new ReportResult(this, content.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            // Copying into a new list lets AddRange append the session VPNs without touching
            // ConnectionService.VPNs.
            List<Connection> connections = new List<Connection>(ConnectionService.VPNs);
            connections.AddRange(ConnectionService.ExistingSessionAsVPNs);

            return connections.OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
