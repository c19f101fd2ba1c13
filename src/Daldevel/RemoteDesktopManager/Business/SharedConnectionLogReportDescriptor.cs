/*
 * Describes the shared connection log report: a fixed ID, the activity category, security support,
 * export of invisible columns and an auto-wrapping stylesheet. Generate writes an HTML page with a
 * title heading and a table holding only the column header row. HasAccess decides whether a log
 * row's connection may be shown to the current user.
 */
using Daldevel.RemoteDesktopManager.Helpers;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;
using System.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SharedConnectionLogReportDescriptor : ReportDescriptor
    {
        public SharedConnectionLogReportDescriptor()
        {
            ReportID = new Guid("{4CBD2641-EDFE-4D19-BD64-236FE246FDB4}");
            ReportType = ReportType.SharedConnectionLog;
            Name = BusinessResources.ReportType_SharedConnectionLog;
            SvgName = SvgNames.SharedLog;
            Category = ReportCategory.Activity;
            ExportInvisibleColumns = true;
            IsSecuritySupported = true;
            CssName = "ReportAutoWrapCss";
        }

        public override bool IsVisible
        {
            get
            {
                // Visible only when a data source exists, its Security object exists, and that
                // object reports both IsSupported and IsSecurityGroupSupported; any missing piece
                // short-circuits to false.
                return (ConnectionService.DataSource != null && ConnectionService.DataSource.Security != null && ConnectionService.DataSource.Security.IsSupported && ConnectionService.DataSource.Security.IsSecurityGroupSupported);
            }
        }

        protected override ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            // A result with null Content makes the base Execute return false without opening a
            // viewer.
            if (data == null)
            {
                return new ReportResult(this, null, parameter);
            }

            StringBuilder content = new StringBuilder();
            HtmlHeader(content, Title, CssName, ReportID);
            // The heading id is "Header" followed by the application tag, so the stylesheet can
            // target it per application.
            HtmlH1(content, Title, "Header" + ApplicationService.Descriptor.ApplicationTag);
            HtmlTableStart(content);

            // These thirteen captions set the column order. HtmlTableHeader drops any empty
            // caption, so a blank resource string would remove that column from the header.
            string[] values = new string[] {
                                               UIResources.gbFolder,
                                               UIResources.gbConnection,
                                               UIResources.gbMessage,
                                               UIResources.gbOnOpenComment,
                                               UIResources.gbOnCloseComment,
                                               UIResources.gbLogDate,
                                               UIResources.gbEndDate,
                                               UIResources.gbActiveTime,
                                               UIResources.gbDuration,
                                               UIResources.gbUserName,
                                               UIResources.gbDatabaseUsername,
                                               UIResources.gbMachine,
                                               UIResources.gbConnectionType
                                           };
            HtmlTableHeader(content, values, "HeaderRow");

            HtmlTableEnd(content);
            HtmlFooter(content);


            return new ReportResult(this, content.ToString(), parameter);
        }

        protected override object GetData(ReportParameterInfo parameter)
        {
            return null;
        }

        private bool HasAccess(DataRow dataRow)
        {
            // Administrators see every row. Other users need a non-empty ConnectionID value that
            // FindConnection resolves, and reading that column throws if the row has no
            // ConnectionID column.
            if (SecurityManager.IsAdministrator)
            {
                return true;
            }

            string connectionID = dataRow["ConnectionID"].ToString();
            if (string.IsNullOrEmpty(connectionID))
            {
                return false;
            }

            return ConnectionService.FindConnection(connectionID) != null;
        }
    }
}
