using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Writes the table rows of an entry's HTML export.
    /// </summary>
    public static class HtmlExportService
    {
        public const string PasswordMask = "********";

        public static void WriteRow(string id, string label, string value, StringBuilder sb, bool encode)
        {
            sb.AppendLine($"<tr id=\"{id}\"><td>{WebUtility.HtmlEncode(label)}</td><td>{(encode ? WebUtility.HtmlEncode(value) : value)}</td></tr>");
        }

        public static void WriteRowPassword(string id, string label, string value, HtmlExportParameters parameters, StringBuilder sb, bool encode)
        {
            WriteRow(id, label, parameters != null && parameters.IncludePasswords ? value : PasswordMask, sb, encode);
        }

        public static void WriteRowHref(string id, string label, string url, StringBuilder sb)
        {
            var encoded = WebUtility.HtmlEncode(url);
            WriteRow(id, label, $"<a href=\"{encoded}\">{encoded}</a>", sb, false);
        }
    }
}
