/*
 * Produces an HTML report of entries whose warranty date has passed or is approaching, drawn from
 * ConnectionWithSubConnections. GetData filters by the warranty predicate that matches the two
 * show flags, sorts by full name and returns a List<Connection>. Generate casts its data argument
 * back to that list and writes one row for each of IsExpiredWarranty and IsExpiringWarranty that
 * holds. If both flags are off, GetData returns null and Generate answers with a ReportResult
 * holding no HTML.
 */
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionExpiredWarrantyReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Read by both GetData and Generate, so the filter applied and the rows written always
        /// follow the same flag values.
        /// </summary>
        private bool showExpired = true;
        private bool showExpiring = true;

        public ConnectionExpiredWarrantyReportDescriptor()
        {
            ReportID = new Guid("{80875AE9-99E2-44D2-96DF-951029AB7013}");
            ReportType = ReportType.ExpiredWarrantyReport;
            Name = BusinessResources.ReportType_ConnectionExpiredWarranty;
            SvgName = SvgNames.Warranty;
            Category = ReportCategory.Fundamentals;
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            if (data == null)
            {
                return new ReportResult(this, null, parameter);
            }

            List<Connection> connections = (List<Connection>)data;
            StringBuilder sb = new StringBuilder();
            ReportDescriptor.HtmlHeader(sb, title: Title, cssName: CssName, reportID: ReportID);
            HtmlH1(sb, Title, "Header" + ApplicationService.Descriptor.ApplicationTag);

            HtmlTableStart(sb);
            HtmlTableHeader(sb, new[] { UIResources.lblFolder, UIResources.lblName, UIResources.lblExpiration, UIResources.lblStatus, }, "HeaderRow");

            foreach (Connection connection in connections)
            {
                // Expired rows carry a fixed expired-warranty message in the status column rather
                // than the entry's status text.
                if (showExpired && connection.IsExpiredWarranty)
                {
                    HtmlTableRowStart(sb);
                    HtmlTableColumn(sb, connection.GroupMain);
                    HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                    HtmlTableColumn(sb, FormatManager.FormatDate(connection.MetaInformation.Warranty, false));
                    HtmlTableColumn(sb, MsgResources.NotiticationExpiredWarranty);
                    HtmlTableRowEnd(sb);
                }

                if (showExpiring && connection.IsExpiringWarranty)
                {
                    HtmlTableRowStart(sb);
                    HtmlTableColumn(sb, connection.GroupMain);
                    HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                    HtmlTableColumn(sb, FormatManager.FormatDate(connection.MetaInformation.Warranty, false));
                    // Warranty is nullable. A missing date falls back to today so GetRemaining
                    // still gets a date to measure from.
                    HtmlTableColumn(sb, FormatManager.GetRemaining(connection.MetaInformation.Warranty ?? DateTime.Today, false));
                    HtmlTableRowEnd(sb);
                }
            }
            HtmlTableEnd(sb);

            HtmlFooter(sb);

            return new ReportResult(this, sb.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            IEnumerable<Connection> filteredConnection;
            if (showExpired && showExpiring)
            {
                // Searches ConnectionWithSubConnections rather than ConnectionsCache, like the
                // passport report.
                filteredConnection = ConnectionService.ConnectionWithSubConnections.Where(ConnectionStatusManager.IsExpiredOrExpiringWarranty);
            }
            else if (showExpired)
            {
                filteredConnection = ConnectionService.ConnectionWithSubConnections.Where(ConnectionStatusManager.IsExpiredWarranty);
            }
            else if (showExpiring)
            {
                filteredConnection = ConnectionService.ConnectionWithSubConnections.Where(ConnectionStatusManager.IsExpiringWarranty);
            }
            else
            {
                return null;
            }

            // Sorted by NameFull, then NameExpanded. ToList gives Generate the List<Connection> it
            // casts its data to.
            return filteredConnection.OrderBy(connection => connection.NameFull).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
