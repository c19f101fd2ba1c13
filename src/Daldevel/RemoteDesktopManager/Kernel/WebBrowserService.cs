using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// What a web login page gets of an entry.
    /// </summary>
    public static class WebBrowserService
    {
        /// <summary>
        /// The one-time password of the entry; null, as the entries hold no one-time password settings.
        /// </summary>
        public static OtpResult GetOtpResult(IWebConnection webConnection)
        {
            return null;
        }

        /// <summary>
        /// Resolves the variables in the values of the web entry's custom auto-fill items.
        /// </summary>
        public static void ResolveCustomAutoFillSettings(Connection connection)
        {
            foreach (var item in connection.Web.CustomAutoFillHtmlItems)
            {
                item.ResolvedValue = VariableManager.ReplaceVariables(item.Value, connection);
            }
        }
    }

    public class OtpResult
    {
        public string Code { get; set; }
    }
}
