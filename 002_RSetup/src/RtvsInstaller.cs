using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// RTVS installer.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Rtvs",
        Justification = "RTVS is a component name")]
    public class RtvsInstaller : ExeInstaller
    {
        /// <summary>
        /// Component name passed to the base installer; it keys this package's file in the cache.
        /// </summary>
        private const string componentName = "RTVS";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">RTVS version</param>
        /// <param name="language">RTVS language</param>
        public RtvsInstaller(string cacheDirectory, string version, string language)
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
                // Empty, so only the passive or quiet switch is passed and the package installs to
                // its own default location.
                return "";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a passive (headless) install.
        /// </summary>
        public override string PassiveArg
        {
            get
            {
                // Shows progress but asks nothing, unlike QuietArg, which shows no UI at all.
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
                // Uninstall has no /norestart here, unlike the Visual C++ runtime installers.
                return "/uninstall";
            }
        }
    }
}
