using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// MPI Installer
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Mpi",
        Justification = "Mpi is a component name")]
    public class MpiInstaller : ExeInstaller
    {
        /// <summary>
        /// Component name passed to the base installer; it keys this package's file in the cache.
        /// </summary>
        private const string componentName = "MPI";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">MPI version</param>
        /// <param name="language">MPI language</param>
        public MpiInstaller(string cacheDirectory, string version, string language)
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
                // -force is the only install argument, and no destination folder is passed to this
                // package.
                return "-force";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a passive (headless) install.
        /// </summary>
        public override string PassiveArg
        {
            get
            {
                // Passive and quiet are both -unattend, so isHidden makes no difference to this
                // package's arguments.
                return "-unattend";
            }
        }

        /// <summary>
        /// Specifies the command line arg designating a quiet (unattended) install.
        /// </summary>
        public override string QuietArg
        {
            get
            {
                return "-unattend";
            }
        }

        /// <summary>
        /// Specifies the command line args used to uninstall the package.
        /// </summary>
        public override string UninstallArgs
        {
            get
            {
                // -uninstall takes no restart switch, unlike the Visual C++ runtime installers.
                return "-uninstall";
            }
        }
    }
}
