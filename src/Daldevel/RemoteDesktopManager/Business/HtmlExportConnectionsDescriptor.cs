/*
 * Registers the HTML connection export report in the CSV category with the session icon and a
 * fixed ID. Data loading and generation come from the base class.
 */
using System;

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HtmlExportConnectionsDescriptor : ReportDescriptor
    {
        public HtmlExportConnectionsDescriptor()
        {
            ReportID = new Guid("{66079BB7-D174-4E0A-895B-CC9025F52975}");
            ReportType = ReportType.HTMLExportConnection; 
            Name = BusinessResources.ReportType_HtmlExportConnection;
            SvgName = SvgNames.Session;
            Category = ReportCategory.CSV;
            // CssName holds a fully qualified manifest resource name rather than a short name like
            // the ReportCss that the base constructor assigns.
            base.CssName = "Daldevel.RemoteDesktopManager.Resources.CSS.ExportHtmlStyle.css";
        }
    }
}
