using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// What the user may do: the local data source has a single user, who may do everything.
    /// </summary>
    public static class SecurityManager
    {
        public static bool AllowAdd => true;

        /// <summary>
        /// Only a null entry cannot be edited.
        /// </summary>
        public static bool EnableEdit(Connection connection)
        {
            return connection != null;
        }

        public static CanSaveResult CanEdit(Connection connection)
        {
            // Always allowed, with no message.
            return new CanSaveResult(true, null);
        }

        public static string GetCurrentLoggedInUser()
        {
            // The operating system account name of the process.
            return System.Environment.UserName;
        }

        public static bool UserHasAccess(string userName, UserHasAccessMode mode)
        {
            // Grants every user every mode.
            return true;
        }
    }

    public static class SecurityRoleManager
    {
        public static CanExecuteResult CanExecute(Connection connection)
        {
            return CanExecuteResult.Allowed;
        }
    }

    /// <summary>
    /// Whether something may be saved, and why not.
    /// </summary>
    public class CanSaveResult
    {
        public CanSaveResult(bool result, string message)
        {
            Result = result;
            Message = message;
        }

        public bool Result { get; }

        public string Message { get; }
    }
}
