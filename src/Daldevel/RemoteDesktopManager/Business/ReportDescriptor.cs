using System;
using Daldevel.Drawing;
using System.Net;
using System.Text;

using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Helpers;

namespace Daldevel.RemoteDesktopManager.Business
{    
    /// <summary>
    /// Base of a report that gathers data and renders it as an HTML page. Subclasses override
    /// Configure, GetData and Generate; Execute chains them and stops at the first step that fails.
    /// </summary>
    public abstract class ReportDescriptor
    {
        #region Variables

        private Image imageLarge;
        private Image imageSmall;
        private string title;
	
        #endregion

        #region Constructors

        /// <summary>
        /// Defaults a subclass may change through the protected setters: reports are customizable
        /// and use the "ReportCss" style sheet.
        /// </summary>
        protected ReportDescriptor()
        {
            IsCustomizable = true;
            CssName = "ReportCss";            
        }

        #endregion
		
        #region Properties

        /// <summary>
        /// Gets the category name of a report instance
        /// </summary>
        public ReportCategory Category { get; protected set; }

        /// <summary>
        /// Gets the css file name.
        /// </summary>
        /// <value>The name of the CSS file.</value>
	    public string CssName { get; protected set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether [export invisible columns].
        /// </summary>
        /// <value><c>true</c> if [export invisible columns]; otherwise, <c>false</c>.</value>
        public bool ExportInvisibleColumns { get; protected set; }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>The image.</value>
        public Image ImageLarge
        {
            get
            {
                // Built on first access and kept afterwards; a null result is retried on the next
                // access.
                if (imageLarge == null)
                {
                    // Without an SVG name the generic report image is used.
                    if (string.IsNullOrEmpty(SvgName))
                    {
                        imageLarge = ImageResources.GetSvgLargeImage(SvgNames.Report, ImagePaletteType.ImagePalette_Common_Large);
                    }
                    else
                    {
                        imageLarge = ImageResources.GetSvgLargeImage(SvgName, ImagePaletteType.ImagePalette_Common_Large);
                    }                    
                }

                return imageLarge;
            }            
        }

        /// <summary>
        /// Gets the image
        /// </summary>
        /// <value>The image.</value>
        public Image ImageSmall
        {
            get
            {
                // Built on first access and kept afterwards; a null result is retried on the next
                // access.
                if (imageSmall == null)
                {
                    // Without an SVG name the generic report image is used.
                    if (string.IsNullOrEmpty(SvgName))
                    {
                        imageSmall = ImageResources.GetSvgSmallImage(SvgNames.Report, ImagePaletteType.ImagePalette_Common_Small);
                    }
                    else
                    {
                        imageSmall = ImageResources.GetSvgSmallImage(SvgName, ImagePaletteType.ImagePalette_Common_Small);
                    }                    
                }

                return imageSmall;
            }            
        }

        /// <summary>
        /// Gets a value indicating whether this instance is customizable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is customizable; otherwise, <c>false</c>.
        /// </value>
        public bool IsCustomizable { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this instance is security supported.
        /// </summary>
        /// <value><c>true</c> if this instance is security supported; otherwise, <c>false</c>.</value>
        public bool IsSecuritySupported { get; protected set; }

        /// <summary>
        /// Determines if the report is visible in the general context
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsVisible
        {
            // Every report is visible unless a subclass overrides this.
            get { return true; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; protected set; }

        /// <summary>
        /// Get a unique identifier
        /// </summary>
        public Guid ReportID { get; protected set; }

        /// <summary>
        /// Gets the type of the report.
        /// </summary>
        /// <value>The type of the report.</value>
        public ReportType ReportType { get; protected set; }

        /// <summary>
        /// Gets the name of the SVG.
        /// </summary>
        /// <value>The name of the SVG.</value>
        public string SvgName { get; protected set; }

        /// <summary>
        /// The title of the report
        /// </summary>
        public virtual string Title
        {
            get
            {
                // Null or empty falls back to Name, so a report that sets only Name still has a
                // title.
                if (string.IsNullOrEmpty(title))
                {
                    return Name;
                }

                return title;
            }
            protected set
            {
                title = value;
            }
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Gets the CSS text.
        /// </summary>
        /// <param name="defaultFileName">Name of the default file.</param>
        /// <param name="reportID">The report id.</param>
        /// <param name="forceCSSTag"></param>
        /// <returns></returns>
        public static string GetCssText(string defaultFileName, Guid reportID, bool forceCSSTag = true)
        {
            // Lookup order: CSS set in the report options, then the embedded resource, then
            // defaultFileName used as given. The first non-empty text wins; with none the result
            // is empty. With forceCSSTag false the raw text is returned, otherwise it goes through
            // PrepareCssText.
            string cssText = ReportService.GetOptionReportCSS(reportID);
            if (!string.IsNullOrEmpty(cssText))
            {
                if (!forceCSSTag)
                {
                    return cssText;
                }

				return ManifestManager.PrepareCssText(cssText);
            }

            // ".css" is appended only when missing, so "ReportCss" and "ReportCss.css" both give
            // "Daldevel.RemoteDesktopManager.Resources.CSS.ReportCss.css". defaultFileName must
            // not be null here.
            cssText = ManifestManager.GetText("Daldevel.RemoteDesktopManager.Resources.CSS." + defaultFileName + (!defaultFileName.EndsWith(".css") ? ".css" : string.Empty));
            if (!string.IsNullOrEmpty(cssText))
            {
                if (!forceCSSTag)
                {
                    return cssText;
                }

				return ManifestManager.PrepareCssText(cssText);
            }

            // The name is used as given, without the CSS resource prefix.
            cssText = ManifestManager.GetText(defaultFileName);
            if (!string.IsNullOrEmpty(cssText))
            {
                if (!forceCSSTag)
                {
                    return cssText;
                }

				return ManifestManager.PrepareCssText(cssText);
            }

            return string.Empty;
        }

        /// <summary>
        /// Configures this instance.
        /// </summary>
        /// <returns></returns>
        public virtual ReportParameterInfo Configure()
        {
            // An empty parameter set, so reports without options proceed; a subclass returns null
            // to cancel.
            return new ReportParameterInfo();
        }       

        /// <summary>
        /// Executes the specified undocked.
        /// </summary>
        /// <param name="undocked">if set to <c>true</c> [undocked].</param>
        /// <returns></returns>
        public virtual bool Execute(bool undocked = false)
        {
            // A null at any step returns false before anything is logged or shown; with the base
            // GetData, which returns null, Execute stops here.
            ReportParameterInfo parameters = Configure();
            if (parameters == null)
            {
                return false;
            }

            object data = GetData(parameters);
            if (data == null)
            {
                return false;
            }

            ReportResult result = Generate(data, parameters);
            // Empty content counts as a failure too, so no blank viewer opens; the base Generate
            // always yields null content.
            if (result == null || string.IsNullOrEmpty(result.Content))
            {
                return false;
            }

            // Logged only once a report has content, just before the viewer opens.
            LogManager.LogReportOpened(this);
            EmbeddedViewService.OpenReportViewer(this, result, ImageSmall);

            return true;
        }

        /// <summary>
        /// Refreshes the specified report parameter info.
        /// </summary>
        /// <param name="reportParameterInfo">The report parameter info.</param>
        /// <returns></returns>
        public virtual ReportResult Refresh(ReportParameterInfo reportParameterInfo)
        {
            // Reuses the given parameters without calling Configure, and passes the data to
            // Generate even when null.
            object data = GetData(reportParameterInfo);

            return Generate(data, reportParameterInfo);
        }

        /// <summary>
        /// Creates the HTML attributes.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        /// <returns></returns>
        protected static string HtmlAttributes(string id, string classId = null)
        {
            // Builds the attribute text for a tag, leaving out empty values. E.g. id "a" and class
            // "b" give `id="a" class="b"`; only class "b" gives `class="b"`; neither gives an
            // empty string.
            string attributes = string.Empty;
            if (!string.IsNullOrEmpty(id))
            {
                attributes += string.Format(" id=\"{0}\"", id);
            }

            if (!string.IsNullOrEmpty(classId))
            {
                attributes += string.Format(" class=\"{0}\"", classId);
            }

            return attributes.Trim();
        }

        /// <summary>
        /// Creates the HTML footer.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlFooter(StringBuilder content)
        {
            // Closes the body and html elements that HtmlHeader opens.
            content.Append("\r</body>\r</html>\r");
        }

        /// <summary>
        /// Creates the HTML h1 column.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="value">The value.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlH1(StringBuilder content, string value, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            // An empty attribute string yields a bare tag with no trailing space.
            if (string.IsNullOrEmpty(attribute))
            {
                content.AppendFormat("    <h1>{0}</h1>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <h1 {0}>{1}</h1>\r\n", attribute, value);
            }
        }

        /// <summary>
        /// Creates the HTML h2 column.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="value">The value.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlH2(StringBuilder content, string value, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            if (string.IsNullOrEmpty(attribute))
            {
                content.AppendFormat("    <h2>{0}</h2>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <h2 {0}>{1}</h2>\r\n", attribute, value);
            }
        }

        /// <summary>
        /// Creates the HTML h3 column.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="value">The value.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlH3(StringBuilder content, string value, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            if (string.IsNullOrEmpty(attribute))
            {
                content.AppendFormat("    <h3>{0}</h3>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <h3 {0}>{1}</h3>\r\n", attribute, value);
            }
        }

        /// <summary>
        /// Creates the HTML header.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="title">The title.</param>
        /// <param name="cssName">Name of the CSS.</param>
        /// <param name="reportID">The report id.</param>
        protected static void HtmlHeader(StringBuilder content, string title, string cssName, Guid reportID)
        {
            // Opens the html, head and title elements; the title text is inserted as given.
            content.AppendLine(string.Format(
                "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\r" +
                "<html xmlns=\"http://www.w3.org/1999/xhtml\">\r" +
                "    <head>\r" +
                "      <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\r" +
                "      <title>{0}</title>", title));

            // The style sheet goes inside head; cssName gets ".css" here, so GetCssText does not
            // add it again.
            if (!string.IsNullOrEmpty(cssName))
            {
                HtmlTemplate(content, cssName + ".css", reportID);
            }

            // Closes head and opens body; HtmlFooter closes body.
            content.AppendLine("\r    </head>\r    <body>");
        }

        /// <summary>
        /// Creates the end of the HTML li.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlLiEnd(StringBuilder content)
        {
            content.Append("    </li>\r\n");
        }

        /// <summary>
        /// Creates the start of the HTML li.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlLiStart(StringBuilder content)
        {
            content.Append("    <li>\r\n");
        }

        /// <summary>
        /// Creates the HTML table column.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="value">The value.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableColumn(StringBuilder content, string value, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            if (string.IsNullOrEmpty(attribute))
            {
                content.AppendFormat("    <td>{0}</td>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <td {0}>{1}</td>\r\n", attribute, value);
            }
        }

        /// <summary>
        /// Creates the end of the HTML table column.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlTableColumnEnd(StringBuilder content)
        {
            content.Append("    </td>\r\n");
        }

        /// <summary>
        /// Creates the HTML table column link.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="value">The value.</param>
        /// <param name="link">The link.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableColumnLink(StringBuilder content, string value, string link, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            // Text and link are both HTML-encoded; the text also serves as the title tooltip.
            value = string.Format("<a href=\"http://internal.rdm.example?connection={1}\" title=\"{0}\">{0}</a>", WebUtility.HtmlEncode(value), WebUtility.HtmlEncode(link));
            if (string.IsNullOrEmpty(attribute))
            {
                content.AppendFormat("    <td>{0}</td>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <td {0}>{1}</td>\r\n", attribute, value);
            }
        }

        /// <summary>
        /// Creates the start of the HTML table column.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableColumnStart(StringBuilder content, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            if (string.IsNullOrEmpty(attribute))
            {
                content.Append("    <td>\r\n");
            }
            else
            {
                content.AppendFormat("    <td {0}>\r\n", attribute);
            }
        }

        /// <summary>
        /// Creates the HTML table column URL.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="value">The value.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableColumnURL(StringBuilder content, string value, Connection connection, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            // The link opens the connection through the protocol handler.
            string link = ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open);
            // Text and link are both HTML-encoded; the text also serves as the title tooltip.
            value = string.Format("<a href=\"{1}\" title=\"{0}\">{0}</a>", WebUtility.HtmlEncode(value), WebUtility.HtmlEncode(link));
            if (string.IsNullOrEmpty(attribute))
            {
                content.AppendFormat("    <td>{0}</td>\r\n", value);
            }
            else
            {
                content.AppendFormat("    <td {0}>{1}</td>\r\n", attribute, value);
            }
        }

        /// <summary>
        /// Creates the end of the HTML table.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlTableEnd(StringBuilder content)
        {
            content.Append("  </table>");
        }

        /// <summary>
        /// Creates the HTML table header.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="strings">The strings.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableHeader(StringBuilder content, string[] strings, string classId = null)
        {
            // Null or empty items are skipped, so the row can have fewer cells than strings has
            // items.
            HtmlTableRowStart(content, classId);
            foreach (string item in strings)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    HtmlTableColumn(content, item);
                }
            }
            HtmlTableRowEnd(content);
        }

        /// <summary>
        /// Creates the HTML table row end.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlTableRowEnd(StringBuilder content)
        {
            content.Append("  </tr>\r\n");
        }

        /// <summary>
        /// Creates the HTML table row start.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableRowStart(StringBuilder content, string classId = null)
        {
            // Rows take only a class, never an id.
            string attribute = HtmlAttributes(null, classId);
            if (string.IsNullOrEmpty(attribute))
            {
                content.Append("  <tr>\r\n");
            }
            else
            {
                content.AppendFormat("  <tr {0}>\r\n", attribute.Trim());
            }
        }

        /// <summary>
        /// Creates the HTML table start.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="id">The id.</param>
        /// <param name="classId">The class id.</param>
        protected static void HtmlTableStart(StringBuilder content, string id = null, string classId = null)
        {
            string attribute = HtmlAttributes(id, classId);
            if (string.IsNullOrEmpty(attribute))
            {
                content.Append("  <table>\r\n");
            }
            else
            {
                content.AppendFormat("  <table {0}>\r\n", attribute.Trim());
            }
        }

        /// <summary>
        /// Creates the HTML template.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="defaultFileName">Name of the default file.</param>
        /// <param name="reportID">The report id.</param>
        protected static void HtmlTemplate(StringBuilder content, string defaultFileName, Guid reportID)
        {
            // Uses the default forceCSSTag, so the text goes through PrepareCssText; nothing is
            // appended when no CSS is found.
            string cssText = GetCssText(defaultFileName, reportID);
            if (!string.IsNullOrEmpty(cssText))
            {
                content.Append(cssText);
            }
        }

        /// <summary>
        /// Creates the end of the HTML ul.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlUlEnd(StringBuilder content)
        {
            content.Append("    </ul>\r\n");
        }

        /// <summary>
        /// Creates the start of the HTML ul.
        /// </summary>
        /// <param name="content">The content.</param>
        protected static void HtmlUlStart(StringBuilder content)
        {
            content.Append("    <ul>\r\n");
        }

        /// <summary>
        /// The base yields null content, which makes Execute return false; subclasses return the
        /// rendered HTML.
        /// </summary>
        protected virtual ReportResult Generate(object data, ReportParameterInfo parameter)
        {
            return new ReportResult(this, null, parameter);
        }

        protected virtual object GetData(ReportParameterInfo parameter)
        {
            // Null makes Execute stop; subclasses return the data that Generate renders.
            return null;
        }
        
        #endregion
    }

    /// <summary>
    /// Carries no options in the base; reports needing options extend it and return it from
    /// Configure.
    /// </summary>
    public class ReportParameterInfo
    {
        #region Constructors

        public ReportParameterInfo() { }

        #endregion
    }
	
    /// <summary>
    /// The rendered HTML together with the report and the parameters that produced it, which
    /// Refresh can take again.
    /// </summary>
    public class ReportResult
    {
        #region Constructors

        public ReportResult(ReportDescriptor report, string content, ReportParameterInfo parameters)
        {
            Report = report;
            Content = content;
            Parameters = parameters;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content { get; private set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public ReportParameterInfo Parameters { get; private set; }

        /// <summary>
        /// Gets the report.
        /// </summary>
        /// <value>The report.</value>
        public ReportDescriptor Report { get; private set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            // Follows the report's Title, so it reflects the Name fallback.
            get { return Report.Title; }
        }
        #endregion
    }
}
