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
        /// <summary>
        /// A new folder per run, so the tests never touch the user's own settings.
        /// </summary>
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The variables are set before GTK starts and before anything reads the settings folder.
        /// </summary>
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
            Exception error = null;
            var handledAt = DateTime.Now;
            var timer = GLib.Timeout.Add(50, () =>
            {
                var dialog = Window.ListToplevels().OfType<Dialog>().LastOrDefault(w => w.Visible && w.Modal);
                // A handled dialog stays listed until it closes, so the same one is skipped for 5
                // seconds; one still open after that goes to the next step, or fails if none are
                // left.
                if (dialog == null || (dialog == handled && DateTime.Now - handledAt < TimeSpan.FromSeconds(5)))
                {
                    return true;
                }

                handled = dialog;
                handledAt = DateTime.Now;
                var step = pending.Count == 0 ? null : pending.Dequeue();
                // The step runs from an idle callback, so this timeout returns at once and keeps
                // polling.
                GLib.Idle.Add(() =>
                {
                    try
                    {
                        if (step == null)
                        {
                            throw new InvalidOperationException("Unexpected or unanswered dialog: " + dialog.Title);
                        }

                        step(dialog);
                    }
                    catch (Exception e)
                    {
                        error = error ?? e;
                        // Closing the failed dialog lets the action's modal run return rather than
                        // hang the test; only the first error is kept.
                        dialog.Respond(ResponseType.DeleteEvent);
                    }

                    return false;
                });

                return true;
            });

            try
            {
                action();
            }
            finally
            {
                // Removed even when the action throws, so the timer never fires during a later
                // test.
                GLib.Source.Remove(timer);
            }

            if (error != null)
            {
                throw new Exception("A dialog step failed", error);
            }

            // Every step must have been given a dialog.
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
                foreach (var child in container.Children.SelectMany(FindAll<T>))
                {
                    yield return child;
                }
            }
        }

        public static void Click(Widget root, string label)
        {
            // Throws when no button has that label.
            FindAll<Button>(root).First(b => b.Label == label).Click();
        }

        /// <summary>
        /// Runs the GTK events for a while (timeouts included) in a main loop, as the program does: other threads then hand
        /// their GTK work to this one (ThreadManager.Invoke) rather than doing it on their own.
        /// </summary>
        public static void Pump(int milliseconds = 0)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            GLib.Idle.Add(() =>
            {
                // Runs at least once, so a zero wait still drains the pending events.
                do
                {
                    while (Application.EventsPending())
                    {
                        Application.RunIteration();
                    }

                    System.Threading.Thread.Sleep(5);
                }
                while (DateTime.Now < end);

                Application.Quit();
                return false;
            });
            Application.Run();
        }
    }
}
