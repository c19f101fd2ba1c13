using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteDesktopManager.Tests
{
    /// <summary>
    /// A settings folder of the tests' own (HOME and XDG_CONFIG_HOME point at it), GTK, and dialogs answered by the tests.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Application.Init();
        }

        /// <summary>
        /// An empty settings folder, the options read again and the local data source opened.
        /// </summary>
        public static void Reset()
        {
            if (Directory.Exists(ApplicationService.SettingsFolder))
            {
                Directory.Delete(ApplicationService.SettingsFolder, true);
            }

            UIService.FrmMain = null;
            UIService.MainFormReady = false;
            OptionManager.Reload();
            DataSourceManager.Open();
        }

        /// <summary>
        /// Runs the action; each modal dialog it opens is handed, in order, to the next step.
        /// </summary>
        public static void WithDialogs(System.Action action, params Action<Dialog>[] steps)
        {
            var pending = new Queue<Action<Dialog>>(steps);
            Window handled = null;
            var timer = GLib.Timeout.Add(50, () =>
            {
                var dialog = Window.ListToplevels().OfType<Dialog>().LastOrDefault(w => w.Visible && w.Modal && (w != handled || !handled.Visible));
                if (dialog != null && pending.Count > 0)
                {
                    handled = dialog;
                    pending.Dequeue()(dialog);
                }

                return pending.Count > 0;
            });

            try
            {
                action();
            }
            finally
            {
                if (pending.Count > 0)
                {
                    GLib.Source.Remove(timer);
                }
            }

            Assert.Empty(pending);
        }

        public static IEnumerable<T> FindAll<T>(Widget root) where T : Widget
        {
            if (root is T match)
            {
                yield return match;
            }

            if (root is Container container)
            {
                foreach (var child in container.AllChildren.OfType<Widget>().SelectMany(FindAll<T>))
                {
                    yield return child;
                }
            }
        }

        public static void Click(Widget root, string label)
        {
            FindAll<Button>(root).First(b => b.Label == label).Click();
        }

        /// <summary>
        /// Runs the GTK events for a while (timeouts included).
        /// </summary>
        public static void Pump(int milliseconds = 0)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }

                System.Threading.Thread.Sleep(5);
            }
            while (DateTime.Now < end);
        }
    }
}
