/*
 * Extends the base cab installer for the SRS component with steps that run after the base install.
 * Once the base install succeeds, it resolves the final destination directory. It then writes a
 * modern indicator file for Default or Server flavors, and removes an o16n subdirectory for named
 * instances or Client installs. A failed base install or a failed directory lookup ends the method
 * early with a status code. A failed indicator write or directory delete only logs a warning, and
 * the method still returns Success.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using RSetup.Properties;

namespace RSetup
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Srs", Justification = "SRS is a component name")]
    public class SrsInstaller : CabInstaller
    {
        private const string componentName = "SRS";

        public SrsInstaller(string cacheDirectory, string version, string language, string baselineRuntimeVersion)
            : base(cacheDirectory, version, language, componentName, baselineRuntimeVersion)
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override SetupException.StatusCode InstallToDirectory(string instanceName, string installerFile, string sourceDirectory, string destinationDirectory, InstallFlavor flavor, bool isHidden)
        {
            // The base install runs first, and every later step depends on its success, so any
            // other status is passed back unchanged.
            SetupException.StatusCode status = base.InstallToDirectory(instanceName, installerFile, sourceDirectory, destinationDirectory, flavor, isHidden);
            if (status != SetupException.StatusCode.Success)
            {
                return status;
            }

            // The incoming path is replaced by the resolved one. A null result is reported as
            // InstallError, so the cleanup below never runs against an unresolved path.
            destinationDirectory = this.GetDestinationDirectory(destinationDirectory);
            if (destinationDirectory == null)
            {
                return SetupException.StatusCode.InstallError;
            }

            if (status == SetupException.StatusCode.Success)
            {
                if (flavor == InstallFlavor.Default || flavor == InstallFlavor.Server)
                {
                    // Only write the indicator file if we are actually doing a full installation.
                    bool success = Utilities.EnsureModernIndicatorFile(destinationDirectory);
                    if (!success)
                    {
                        // A failed indicator write is only logged as a warning, and the install
                        // still counts as successful.
                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, ErrorMessages.ErrorWritingBindingFile));
                    }
                }
            }

            // delete the source directory when everything is done
            if (status == SetupException.StatusCode.Success && (!String.IsNullOrEmpty(instanceName) || (flavor == InstallFlavor.Client)))
            {
                // Cleanup applies only when an instance name is given or the flavor is Client; for
                // example, a Server install with an empty instance name keeps its o16n folder.
                string sourceWebServerDir = Path.Combine(destinationDirectory, @"o16n");
                if (Directory.Exists(sourceWebServerDir))
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Messages.DeletingSourceDirectory, sourceWebServerDir));
                    try
                    {
                        // The recursive delete removes the whole subtree. Any exception is caught
                        // and logged, so a locked file cannot turn a finished install into a
                        // failure.
                        Directory.Delete(sourceWebServerDir, true);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, ErrorMessages.ErrorDeletingSourceDirectory, e.Message));
                    }
                }
            }

            // On this path the status is always Success.
            return status;
        }
    }
}
