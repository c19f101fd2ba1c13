/*
 * Renders an HTML table of cached connections whose status is among a selection fixed when the
 * descriptor is constructed. The constructor reads the saved status IDs from OptionService and
 * falls back to DefaultStatusSelection when none are stored. GetData keeps connections matching
 * any selected descriptor and sorts them by folder and name. Generate casts that list back and
 * writes the folder, linked name and status text for each one. Saved IDs changed after
 * construction do not affect an existing instance.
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
    public class ConnectionStatusReportDescriptor : ReportDescriptor
    {
        /// <summary>
        /// Set once in the constructor. It follows the order of ConnectionStatusDecriptors, not the
        /// order of the saved IDs.
        /// </summary>
        private readonly ConnectionStatusDescriptor[] selectedConnectionStatusDescriptors;

        public ConnectionStatusReportDescriptor()
        {
            ReportID = new Guid("{D44353D2-5CB2-4151-B847-100E1D34AF50}");
            ReportType = ReportType.ConnectionStatusReport;
            Name = BusinessResources.ReportType_ConnectionStatus;
            SvgName = SvgNames.Status;
            Category = ReportCategory.Inventory;

            if (OptionService.ConnectionStatusReportSelectedStatusIDs.Length == 0)
            {
                selectedConnectionStatusDescriptors = DefaultStatusSelection;
            }
            else
            {
                // Saved IDs with no matching descriptor are dropped. If none match, the selection
                // is empty and GetData returns an empty list, giving a table with only its header
                // row.
                selectedConnectionStatusDescriptors = ConnectionStatusManager.ConnectionStatusDecriptors.Where(descriptor => OptionService.ConnectionStatusReportSelectedStatusIDs.Any(s => descriptor.ID == s)).ToArray();
            }
        }

        public static ConnectionStatusDescriptor[] DefaultStatusSelection
        {
            // Every known descriptor except the one with this ID. GetData treats that same ID,
            // when selected, as matching connections whose Status is null or empty.
            get { return ConnectionStatusManager.ConnectionStatusDecriptors.Where(c => c.ID != "{B299F468-BC24-43cb-9417-4FEDFC813E7C}").ToArray(); }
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
            HtmlTableHeader(sb, new[] { UIResources.lblFolder, UIResources.lblName, UIResources.lblStatus }, "HeaderRow");

            foreach (Connection connection in connections)
            {
                HtmlTableRowStart(sb);
                HtmlTableColumn(sb, connection.GroupMain);
                HtmlTableColumnURL(sb, connection.NameExpanded, connection);
                HtmlTableColumn(sb, ConnectionStatusManager.GetConnectionStatusText(connection.Status));
                HtmlTableRowEnd(sb);
            }
            HtmlTableEnd(sb);

            HtmlFooter(sb);

            return new ReportResult(this, sb.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return ConnectionService.ConnectionsCache
                .Where(connection => selectedConnectionStatusDescriptors.Any(selectedStatus => connection.Status == selectedStatus.ID ||
                                                                                               selectedStatus.ID == "{B299F468-BC24-43cb-9417-4FEDFC813E7C}" && String.IsNullOrEmpty(connection.Status)))
                .OrderBy(connection => connection.GroupMain)
                .ThenBy(connection => connection.NameExpanded).ToList();
        }
    }
}
