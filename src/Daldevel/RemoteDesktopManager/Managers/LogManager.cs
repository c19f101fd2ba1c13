/*
 * Sends log messages to a single text file in the settings folder, one line per message stamped
 * with the local time and a level. Errors are printed to standard error as well, and the options
 * decide which other debug levels reach the file; info lines are always written.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the application log (RemoteDesktopManager.log in the settings folder); errors go to the console too.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Serialises the appends so that lines written from different threads don't interleave in
        /// the file.
        /// </summary>
        private static readonly object logLock = new object();

        public static string LogFileName => Path.Combine(ApplicationService.SettingsFolder, "RemoteDesktopManager.log");

        /// <summary>
        /// Options.IsDebugLevel is always true for Error, so an error reaches both the console and
        /// the file, while other levels are written only when listed in the options.
        /// </summary>
        public static void LogDebug(string message, DebugLevel level)
        {
            if (level == DebugLevel.Error)
            {
                Console.Error.WriteLine(message);
            }

            if (OptionManager.Options.IsDebugLevel(level))
            {
                Write(level, message);
            }
        }

        public static void LogDebug(Exception exception, bool showMessage, bool isError)
        {
            // ToString includes the exception type and stack trace, but only the short Message is
            // shown to the user.
            LogDebug(exception.ToString(), isError ? DebugLevel.Error : DebugLevel.Debug);
            if (showMessage)
            {
                UIService.ShowErrorMessage(exception.Message, false);
            }
        }

        public static void LogSilentError(Exception exception)
        {
            LogDebug(exception, false, true);
        }

        /// <summary>
        /// Keeps a trace of what was done with an entry (credentials sent, copied...).
        /// </summary>
        public static void LogInfo(string message)
        {
            // A null level bypasses the option check and is printed as "Info".
            Write(null, message);
        }

        public static void LogCredentialsSentToPlugin(Connection connection, bool isWeb)
        {
            LogInfo($"Credentials of {connection.Name} [{connection.ID}] sent to the {(isWeb ? "browser extension" : "plugin")}");
        }

        private static void Write(DebugLevel? level, string message)
        {
            lock (logLock)
            {
                // Creates the folder on every write, so the first message works even before
                // anything else has created the settings folder.
                Directory.CreateDirectory(ApplicationService.SettingsFolder);
                // Each line reads year-month-day hours:minutes:seconds, then the level name or
                // Info, a colon and the message.
                File.AppendAllText(LogFileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level?.ToString() ?? "Info"}: {message}{Environment.NewLine}");
            }
        }
    }
}
