namespace RSetup
{
    /// <summary>
    /// Visual C++ 2013 CoreRuntime installer.
    /// </summary>
    public class CoreRuntimeInstaller : ExeInstaller
    {
        /// <summary>
        /// Component name passed to the base installer; it keys this package's file among the
        /// cached installers.
        /// </summary>
        private const string componentName = "CORERUNTIME";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">CoreRuntime version</param>
        /// <param name="language">CoreRuntime language</param>
        public CoreRuntimeInstaller(string cacheDirectory, string version, string language)
            : base(cacheDirectory,
                   version,
                   language,
                   componentName)
        {
        }

        /// <summary>
        /// Specifies the command line args used to install to user specified folder
        /// using corimstlr.exe or its equivalent.  Do not include any path annotation
        /// or the "ENTRIESBEGIN" marker.
        /// </summary>
        public override string InstallArgs
        {
            get
            {
                // Install args always carry /norestart, so a pending reboot comes back to the
                // caller as an exit code and the machine does not restart in the middle of the
                // run.
                return "/install /norestart";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a passive (headless) install.
        /// </summary>
        public override string PassiveArg
        {
            get
            {
                // Used for a visible but unattended install; which of this or QuietArg is applied
                // is left to the base installer.
                return "/passive";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a quiet (unattended) install.
        /// </summary>
        public override string QuietArg
        {
            get
            {
                return "/quiet";
            }
        }

        /// <summary>
        /// Specifies the command line args used to uninstall the package.
        /// </summary>
        public override string UninstallArgs
        {
            get
            {
                // Uninstall also carries /norestart, so removing the package never restarts the
                // machine either.
                return "/uninstall /norestart";
            }
        }
    }
}
