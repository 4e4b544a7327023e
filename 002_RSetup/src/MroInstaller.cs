using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// MRO installer.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Mro",
        Justification = "MRO is a component name")]
    public class MroInstaller : ExeInstaller
    {
        /// <summary>
        /// Component name passed to the base installer; it keys this package's file in the cache.
        /// </summary>
        private const string componentName = "MRO";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">MRO version</param>
        /// <param name="language">MRO language</param>
        public MroInstaller(string cacheDirectory, string version, string language)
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
                // %DESTDIR% is a placeholder left for the base installer to fill with the
                // destination directory. The quotes keep paths that contain spaces together.
                return "/DIR=\"%DESTDIR%\"";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a passive (headless) install.
        /// </summary>
        public override string PassiveArg
        {
            get
            {
                // Passive and quiet both map to /VERYSILENT, so a visible install still shows no
                // UI for this package.
                return "/VERYSILENT";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a quiet (unattended) install.
        /// </summary>
        public override string QuietArg
        {
            get
            {
                return "/VERYSILENT";
            }
        }

        /// <summary>
        /// Specifies the command line args used to uninstall the package.
        /// </summary>
        public override string UninstallArgs
        {
            get
            {
                // Empty because this package has no uninstall command; UninstallFromDirectory
                // below refuses instead of running one.
                return string.Empty;    // uninstall isn't supported
            }
        }

        /// <summary>
        /// MRO does not support an uninstall.
        /// </summary>
        /// <param name="instanceName">the name of the instance.  Unused.</param>
        /// <param name="installerFile">Unused</param>
        /// <param name="destinationDirectory">Unused</param>
        /// <param name="flavor">Unused</param>
        /// <param name="isHidden">Unused</param>
        public override bool UninstallFromDirectory(
            string instanceName,
            string installerFile,
            string destinationDirectory,
            InstallFlavor flavor,
            bool isHidden)
        {
            // Every uninstall request is logged as an error and fails without running anything,
            // whatever the arguments.
            Log.WriteLog(LogLevel.Error, Properties.ErrorMessages.UninstallNotSupported);
            return false;
        }
    }
}
