using System;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client
{
    public static class Program
    {
        /// <summary>
        /// Opens the data source (asking its master key when it needs one) and shows the main window.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Gtk.Application.Init();
            var options = OptionManager.Options;
            DataSourceManager.Open();

            new MainWindow().Show();
            Gtk.Application.Run();
        }
    }
}
