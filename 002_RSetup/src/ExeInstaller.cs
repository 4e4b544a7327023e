/*
 * Runs a component's executable installer with arguments supplied by a subclass, putting the
 * target directory in place of the %DESTDIR% token. For installs it also adds the quiet or passive
 * switch, depending on isHidden. The exit code decides the status, and the base Installer's own
 * install or uninstall step runs only after a fully successful run.
 */
using System;
using System.Globalization;

namespace RSetup
{
    public abstract class ExeInstaller: Installer
    {
        /// <summary>
        /// InstallArgs and UninstallArgs may hold the %DESTDIR% token; PassiveArg or QuietArg is
        /// appended after a space to InstallArgs only, never to UninstallArgs.
        /// </summary>
        public abstract string InstallArgs
        {
            get;
        }

        public abstract string UninstallArgs
        {
            get;
        }

        public abstract string PassiveArg
        {
            get;
        }

        public abstract string QuietArg
        {
            get;
        }

        public override string FileExtension
        {
            get { return "exe"; }
        }

        /// <summary>
        /// Null or empty types are rejected; the generic binary and the Windows executable types
        /// are accepted in any letter case.
        /// </summary>
        public override bool IsValidContentType( string contentType )
        {
            return !String.IsNullOrEmpty( contentType )
                && (
                    0 == String.Compare( contentType, "application/octet-stream", StringComparison.OrdinalIgnoreCase )
                    || 0 == String.Compare( contentType, "application/x-msdownload", StringComparison.OrdinalIgnoreCase )                    
                );
        }

        protected ExeInstaller( string cacheDirectory, string version, string language, string component )
            : base( cacheDirectory, version, language, component ) { }

        /// <summary>
        /// Returns the status mapped from the exit code unless it is Success, in which case the
        /// base install's own status is returned.
        /// </summary>
        public override SetupException.StatusCode InstallToDirectory( string instanceName, string installerFile, string sourceDirectory, string destinationDirectory, InstallFlavor flavor, bool isHidden )
        {
            string arguments = InstallArgs;
            SetupException.StatusCode returnVal = SetupException.StatusCode.Success;

            // Only the upper-case token %DESTDIR% is replaced, because String.Replace is
            // case-sensitive.
            arguments = arguments.Replace( String.Format( CultureInfo.InvariantCulture, "%{0}%", "destDir".ToUpper( CultureInfo.InvariantCulture ) ), destinationDirectory );
            // Example: InstallArgs "/DIR=%DESTDIR%" with destination C:\R and isHidden true
            // becomes "/DIR=C:\R" followed by a space and QuietArg.
            if ( isHidden )
            {
                arguments = arguments + " " + QuietArg;
            }
            else
            {
                arguments = arguments + " " + PassiveArg;
            }

            // Run the exe...
            int exeResult = Utilities.RunCommand( installerFile, arguments, isHidden );
            // Exit codes equal to the numeric value of a known status are passed through
            // unchanged; any other non-zero code becomes InstallError.
            switch ( exeResult )
            {
                // 0 = success
                case 0:
                    returnVal = SetupException.StatusCode.Success;
                    break;

                // 1638 = Product version already installed but files different.
                case (int)SetupException.StatusCode.InstallErrorProductVersion:
                    returnVal = SetupException.StatusCode.InstallErrorProductVersion;
                    break;

                // 3010 = reboot required
                case (int)SetupException.StatusCode.RebootRequired:
                    returnVal = SetupException.StatusCode.RebootRequired;
                    break;

                default:
                    returnVal = SetupException.StatusCode.InstallError;
                    break;
            }

            // Only do migration if previous install successful...
            if ( SetupException.StatusCode.Success == returnVal )
            {
                // Reboot-required and product-version results return here without running the base
                // install.
                returnVal = base.InstallToDirectory( instanceName, installerFile, sourceDirectory, destinationDirectory, flavor, isHidden );
            }

            return returnVal;
        }

        /// <summary>
        /// Only exit code 0 counts as success, so a reboot-required code returns false and skips
        /// the base uninstall.
        /// </summary>
        public override bool UninstallFromDirectory( string instanceName, string installerFile, string destinationDirectory, InstallFlavor flavor, bool isHidden )
        {
            string arguments = UninstallArgs;

            // No quiet or passive switch is added for uninstall; isHidden only reaches RunCommand.
            arguments = arguments.Replace( String.Format( CultureInfo.InvariantCulture, "%{0}%", "destDir".ToUpper( CultureInfo.InvariantCulture ) ), destinationDirectory );
            bool returnVal = Utilities.RunCommand( installerFile, arguments, isHidden ) == 0;

            // Only do migration if previous install successful...
            if ( returnVal )
            {
                returnVal = base.UninstallFromDirectory( instanceName, installerFile, destinationDirectory, flavor, isHidden );
            }

            return returnVal;
        }
    }
}
