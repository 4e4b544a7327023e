using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// Visual C++ Runtime installer.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Vcrt",
        Justification = "VCRT is a component name")]
    public class VcrtInstaller : ExeInstaller
    {
        /// <summary>
        /// Component name passed to the base installer; it keys this package's file in the cache.
        /// </summary>
        private const string componentName = "VCRT";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">VCRT version</param>
        /// <param name="language">VCRT language</param>
        public VcrtInstaller(string cacheDirectory, string version, string language)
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
                // /norestart holds back any reboot so that it comes back as an exit code rather
                // than happening during setup.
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
                // Shows progress without prompting; QuietArg suppresses all UI.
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
                // Uninstall also carries /norestart, so removing the runtime never restarts the
                // machine.
                return "/uninstall /norestart";
            }
        }
    }
}
