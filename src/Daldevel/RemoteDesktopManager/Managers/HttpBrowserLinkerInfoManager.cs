using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The browser extensions associated with the application, kept in the option extension.
    /// </summary>
    public static class HttpBrowserLinkerInfoManager
    {
        public static void AddHttpBrowserLinkerInfo(HttpBrowserLinkerInfo info)
        {
            // No duplicate check is made. The options are saved after each addition.
            OptionManager.OptionExtension.HttpBrowserLinkerInfos.Add(info);
            OptionManager.SaveOptionExtension();
        }

        public static HttpBrowserLinkerInfo GetHttpBrowserLinkerInfo(Guid id)
        {
            // Null when no extension has this id.
            return OptionManager.OptionExtension.HttpBrowserLinkerInfos.FirstOrDefault(i => i.Id == id);
        }
    }
}
