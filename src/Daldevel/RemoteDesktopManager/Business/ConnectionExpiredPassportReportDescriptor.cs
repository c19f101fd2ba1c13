/*
 * Produces an HTML report of entries whose passport expiration date has passed or is approaching.
 * The entries come from ConnectionWithSubConnections. GetData chooses the passport predicate that
 * matches the two show flags, orders by full name and returns a List<Connection>. Generate casts
 * its data argument back to that list and writes one table row for each passport check that holds.
 * Null data, which GetData returns when both flags are off, gives a result with no HTML.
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
    public class ConnectionExpiredPassportReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// These flags select the filter in GetData and also gate each row branch in Generate, so
        /// both methods must agree on them.
        /// </summary>
        private bool showExpired = true;
        private bool showExpiring = true;

        public ConnectionExpiredPassportReportDescriptor()
        {
            ReportID = new Guid("{4CDF3218-5170-4661-ACAE-7291835DCF45}");
            ReportType = ReportType.ExpiredPassportReport;
            Name = BusinessResources.ReportType_ConnectionExpiredPassport;
            SvgName = SvgNames.Passport;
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
            HtmlTableHeader(sb, new[] { UIResources.lblFolder, UIResources.lblName, UIResources.lblExpiration, UIResources.lblStatus }, "HeaderRow");

            foreach (Connection connection in connections)
            {
                // Unlike the expiration report, the status column here holds a fixed
                // expired-passport message instead of the entry's status text.
                if (showExpired && connection.IsExpiredPassport)
                {
                    HtmlTableRowStart(sb);
                    HtmlTableColumn(sb, connection.GroupMain);
                    HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                    HtmlTableColumn(sb, FormatManager.FormatDate(connection.DataEntry.PassportExpiration, false));
                    HtmlTableColumn(sb, MsgResources.NotiticationExpiredPassport);
                    HtmlTableRowEnd(sb);
                }

                // This branch is separate from the expired one, so an entry for which both
                // IsExpiredPassport and IsExpiringPassport hold appears twice, once per branch.
                if (showExpiring && connection.IsExpiringPassport)
                {
                    HtmlTableRowStart(sb);
                    HtmlTableColumn(sb, connection.GroupMain);
                    HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                    HtmlTableColumn(sb, FormatManager.FormatDate(connection.DataEntry.PassportExpiration, false));
                    // For expiring passports, the last column shows the time left before
                    // PassportExpiration instead of a message.
                    HtmlTableColumn(sb, FormatManager.GetRemaining(connection.DataEntry.PassportExpiration, false));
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
                // The source is ConnectionWithSubConnections, not the ConnectionsCache used by the
                // expiration, status and inventory reports.
                filteredConnection = ConnectionService.ConnectionWithSubConnections.Where(ConnectionStatusManager.IsExpiredOrExpiringPassport);
            }
            else if (showExpired)
            {
                filteredConnection = ConnectionService.ConnectionWithSubConnections.Where(ConnectionStatusManager.IsExpiredPassport);
            }
            else if (showExpiring)
            {
                filteredConnection = ConnectionService.ConnectionWithSubConnections.Where(ConnectionStatusManager.IsExpiringPassport);
            }
            else
            {
                return null;
            }

            // Ordered by NameFull, with NameExpanded breaking ties. ToList produces the
            // List<Connection> that Generate casts to.
            return filteredConnection.OrderBy(connection => connection.NameFull).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
