using System;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// The base class for msi installers.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Msi",
        Justification = "Msi is a component name")]
    public abstract class MsiInstaller : Installer
    {
        /// <summary>
        /// The file extension of the installer file.
        /// </summary>
        public override string FileExtension 
        {
            get
            {
                return "msi";
            }
        }

        /// <summary>
        /// The protected constructor.  Use for inheritance only.
        /// </summary>
        protected MsiInstaller(string cacheDirectory, string version, string language, string component)
            : base(cacheDirectory, version, language, component)
        {
        }

        /// <summary>
        /// Test the input to see if it matches the content type value we
        /// associate with this installer.
        /// </summary>
        /// <param name="contentType">The content type to test.</param>
        /// <returns>true if the contentType matches appropriately.</returns>
        public override bool IsValidContentType(string contentType)
        {
            return !string.IsNullOrEmpty(contentType) &&
                string.Compare(contentType, "application/octet-stream", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// The InstallToDirecteory method.
        /// </summary>
        /// <param name="instanceName">the name of the R instance</param>
        /// <param name="installerFile">the acutal file being executed</param>
        /// <param name="isHidden">true to perform a quiet install</param>
        /// <returns>
        /// 0 for success message
        /// 3010 (SetupException.StatusCode.RebootRequired) for reboot required message from installer
        /// else installation failed.
        /// </returns>
        public override SetupException.StatusCode InstallToDirectory(string instanceName, string installerFile, string sourceDirectory, string destinationDirectory, InstallFlavor flavor, bool isHidden)
        {
            // Packages are run through msiexec rather than executed directly, so the exit codes
            // handled below are the ones msiexec returns.
            string exeName = "msiexec.exe";
            StringBuilder installArgsBuilder = new StringBuilder();
            SetupException.StatusCode exitCode = SetupException.StatusCode.Success;

            // note the actual setup arguments
            installArgsBuilder.AppendFormat(@"/i ""{0}""", installerFile);
            // /norestart keeps msiexec from rebooting on its own; a needed reboot surfaces instead
            // as exit code 3010, handled below.
            installArgsBuilder.Append(" /norestart");

            // A hidden install uses /quiet with no UI at all; otherwise /passive shows progress
            // but asks nothing.
            if (isHidden)
            {
                installArgsBuilder.Append(" /quiet");
            }
            else
            {
                installArgsBuilder.Append(" /passive");
            }

            // The same isHidden flag that chooses the msiexec switch is also handed to RunCommand.
            switch(Utilities.RunCommand(exeName, installArgsBuilder.ToString(), isHidden))
            {
                case 0:
                    exitCode = SetupException.StatusCode.Success;
                    break;

                // 3010 is the msiexec code for success with a reboot required; it maps to
                // RebootRequired, so it is never treated as a failure.
                case (int)SetupException.StatusCode.RebootRequired:
                    exitCode = SetupException.StatusCode.RebootRequired;
                    break;

                // Every other nonzero code is reported as an install error, without keeping the
                // raw value.
                default:
                    exitCode = SetupException.StatusCode.InstallError;
                    break;
            }

            // The base step runs only after a clean success. On RebootRequired it is skipped, and
            // the reboot status is what comes back.
            if (exitCode == SetupException.StatusCode.Success)
            {
                exitCode = base.InstallToDirectory(instanceName, installerFile, sourceDirectory, destinationDirectory, flavor, isHidden);
            }

            return exitCode;
        }
    }
}
