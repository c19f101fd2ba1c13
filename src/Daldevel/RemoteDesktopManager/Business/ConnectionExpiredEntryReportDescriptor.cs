/*
 * Builds an HTML report of connections whose expiration date has passed or is close. GetData picks
 * a ConnectionStatusManager predicate from the two show flags, filters the connection cache, sorts
 * by folder then name and returns a List<Connection>. Generate casts its data argument back to
 * that list type and writes one table row for each check that holds. Changing the type GetData
 * returns means changing that cast too. When both flags are off, GetData returns null, and a null
 * data argument yields a ReportResult carrying no HTML.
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
    public class ConnectionExpiredEntryReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Each flag chooses the filter in GetData and also gates one row branch in Generate, so
        /// the two methods must read the same values to stay in step.
        /// </summary>
        private bool showExpired = true;
        private bool showExpiring = true;

        public ConnectionExpiredEntryReportDescriptor()
        {
            ReportID = new Guid("{B30F6C4A-0967-466B-BC4B-3F3253B3CCBD}");
            ReportType = ReportType.ExpiredEntryReport;
            Name = BusinessResources.ReportType_ConnectionExpiredEntry;
            SvgName = SvgNames.Calendar;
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
                // Expired and expiring are tested independently, so an entry passing both checks
                // would produce two rows. The expired row shows the entry's status text; the
                // expiring row shows the time remaining.
                if (showExpired && ConnectionStatusManager.IsExpired(connection))
                {
                    HtmlTableRowStart(sb);
                    HtmlTableColumn(sb, connection.GroupMain);
                    HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                    HtmlTableColumn(sb, FormatManager.FormatDate(connection.MetaInformation.Expiration, false));
                    HtmlTableColumn(sb, ConnectionStatusManager.GetConnectionStatusText(connection.Status));
                    HtmlTableRowEnd(sb);
                }

                if (showExpiring && ConnectionStatusManager.IsExpiring(connection))
                {
                    HtmlTableRowStart(sb);
                    HtmlTableColumn(sb, connection.GroupMain);
                    HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                    HtmlTableColumn(sb, FormatManager.FormatDate(connection.MetaInformation.Expiration, false));
                    // Expiration is nullable here. A missing date falls back to today, so
                    // GetRemaining still receives a value and measures from the current date.
                    HtmlTableColumn(sb, FormatManager.GetRemaining(connection.MetaInformation.Expiration ?? DateTime.Today, false));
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
            // Picks the predicate matching the flag combination. With both flags off there is
            // nothing to list, so null is returned and Generate turns that into an empty result.
            if (showExpired && showExpiring)
            {
                filteredConnection = ConnectionService.ConnectionsCache.Where(ConnectionStatusManager.IsExpiredOrExpiringConnection);
            }
            else if (showExpired)
            {
                filteredConnection = ConnectionService.ConnectionsCache.Where(ConnectionStatusManager.IsExpired);
            }
            else if (showExpiring)
            {
                filteredConnection = ConnectionService.ConnectionsCache.Where(ConnectionStatusManager.IsExpiring);
            }
            else
            {
                return null;
            }

            // Sorting by folder then expanded name keeps a folder's rows together in the table.
            // ToList materialises the query, which is what lets Generate's cast to
            // List<Connection> succeed.
            return filteredConnection.OrderBy(connection => connection.GroupMain).ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
