/*
 * Runs actions on the GTK main thread from any thread, either waiting for them, leaving them
 * queued, or delaying them by a timer. It calls native GTK and GLib functions to check whether a
 * main loop runs and whether the current thread owns the default context.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Runs work on the GTK thread; inline when no main loop runs or when already on it.
    /// </summary>
    public static class ThreadManager
    {
        /// <summary>
        /// Runs the action on the GTK thread and waits for it (unless isAsync).
        /// </summary>
        public static void Invoke(Action action, bool isAsync = false, bool showError = false)
        {
            // Runs inline when already on the GUI thread, where waiting for the idle callback
            // would block the loop that must run it, or when no main loop is running, where
            // nothing would run the callback.
            if (IsGuiThread || gtk_main_level() == 0)
            {
                Run(action, showError);
                return;
            }

            using (var done = new ManualResetEventSlim(false))
            {
                // Captures the failure in the callback so it can be logged later on the calling
                // thread.
                Exception error = null;
                GLib.Idle.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                        // With isAsync the caller has already returned, so the error is logged
                        // inside the callback.
                        if (isAsync)
                        {
                            LogManager.LogDebug(e, showError, true);
                        }
                    }
                    finally
                    {
                        // The event is touched only in the waiting case, because with isAsync the
                        // using block disposes it as soon as the method returns.
                        if (!isAsync)
                        {
                            done.Set();
                        }
                    }

                    // Returning false removes the idle source, so the action runs once.
                    return false;
                });

                if (isAsync)
                {
                    return;
                }

                // Blocks until the GUI thread has run the action.
                done.Wait();
                if (error != null)
                {
                    // The exception is logged but not rethrown, so the caller cannot tell that the
                    // action failed.
                    LogManager.LogDebug(error, showError, true);
                }
            }
        }

        /// <summary>
        /// Runs the action on the GTK thread once the delay (milliseconds) has passed.
        /// </summary>
        public static void Push(Action action, int delay)
        {
            // The delay must not be negative, because the cast to uint turns -1 into 4294967295
            // milliseconds.
            GLib.Timeout.Add((uint)delay, () =>
            {
                Run(action, false);
                return false;
            });
        }

        /// <summary>
        /// The thread that owns the default main context is treated as the GUI thread.
        /// </summary>
        private static bool IsGuiThread => g_main_context_is_owner(g_main_context_default());

        private static void Run(Action action, bool showError)
        {
            try
            {
                // With showError false the exception is not caught here and reaches the caller, or
                // the GLib callback when called from Push.
                action();
            }
            catch (Exception e) when (showError)
            {
                LogManager.LogDebug(e, true, true);
            }
        }

        [DllImport("libgtk-3.so.0")]
        private static extern uint gtk_main_level();

        [DllImport("libglib-2.0.so.0")]
        private static extern IntPtr g_main_context_default();

        [DllImport("libglib-2.0.so.0")]
        private static extern bool g_main_context_is_owner(IntPtr context);
    }
}
