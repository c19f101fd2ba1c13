/*
 * Fixed English message texts, some of them format strings or prefixes that callers complete.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// Message strings (plain English text).
    /// </summary>
    public static class MsgResources
    {
        public static string ClipboardNotification => "Clipboard notification";
        /// <summary>
        /// One placeholder: string.Format with "Password" gives "Password copied to the clipboard".
        /// </summary>
        public static string CustomDataCopiedInTheClipboard => "{0} copied to the clipboard";
        /// <summary>
        /// Two placeholders in order: string.Format with "Server1" and "host1" gives "Do you want
        /// to update the information in Server1 (host1)?"
        /// </summary>
        public static string DoYouWantToUpdateTheInformationInXY => "Do you want to update the information in {0} ({1})?";
        public static string DuplicateGroupExists => "A folder with this name already exists. Do you want to continue?";
        public static string InvalidMasterKey => "The master key is not valid.";
        public static string NameIsRequired => "The name is required.";
        public static string GroupNameIsRequired => "The folder name is required.";
        /// <summary>
        /// Ends with a colon and a space so the failure detail can be appended directly.
        /// </summary>
        public static string RequestHandlerFailed => "The request handler failed: ";
        public static string TheNETHttpListenerIsDisabledInYourRDMOptions => "The .NET HTTP listener is disabled in your options.";
        public static string TheNETHttpListenerIsNotSupportedOnYourOS => "The .NET HTTP listener is not supported on your operating system.";
        /// <summary>
        /// Like RequestHandlerFailed, this ends with ": " so the caller appends the detail.
        /// </summary>
        public static string UnableToPprocessRequest => "Unable to process the request: ";
        public static string YouCantUpdateThisTypeOfCredentials => "You can't update this type of credentials.";
    }
}
