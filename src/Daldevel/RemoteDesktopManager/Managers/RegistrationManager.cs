namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The licence: none can be registered here, so the application is the free edition.
    /// </summary>
    public static class RegistrationManager
    {
        /// <summary>
        /// False until CheckRegistration runs.
        /// </summary>
        public static bool IsReady { get; private set; }

        public static bool IsFreeEdition => true;

        public static bool IsEnterpriseEdition => false;

        /// <summary>
        /// Checks the registration (the free edition needs no key).
        /// </summary>
        public static void CheckRegistration()
        {
            IsReady = true;
            LogManager.LogInfo("Registration: free edition");
        }
    }

    public static class MainFormManager
    {
        /// <summary>
        /// Forwards to RegistrationManager, so calling either one sets IsReady.
        /// </summary>
        public static void CheckRegistration() => RegistrationManager.CheckRegistration();
    }
}
