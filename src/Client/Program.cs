using System;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client
{
    public static class Program
    {
        /// <summary>
        /// Opens the data source (asking its master key when it needs one), starts the browser extension link unless
        /// the options disable it, and shows the main window; quitting stops the link.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // GTK has to be initialised before any widget is created.
            Gtk.Application.Init();
            var options = OptionManager.Options;
            DataSourceManager.Open();
            // The linker is created even when it is disabled, so Stop below always has an object.
            var linker = new HttpBrowserLinker();
            if (!options.DisableHttpLinker)
            {
                linker.Start();
            }

            new MainWindow().Show();
            Gtk.Application.Run();
            // This runs only after the main loop has ended.
            linker.Stop();
        }
    }
}
