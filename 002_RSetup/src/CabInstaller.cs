/*
 * Installs and uninstalls a component shipped as a cabinet archive, using a directory with a
 * runtime-version suffix when the package's runtime version differs from the baseline one. When
 * migration is on, install first moves any old directory aside. It then extracts the archive into
 * the target, copies back files the new package lacks, deletes the moved copy and finally calls
 * the base Installer. If the move keeps failing, the archive is extracted into a temporary
 * directory and copied over the target instead. Uninstall finds the plain and versioned sibling
 * directories, lets the base class uninstall from the highest-versioned one, then deletes them
 * all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using RSetup.Properties;
using System.Threading.Tasks;

namespace RSetup
{
    public abstract class CabInstaller: Installer
    {
        /// <summary>
        /// baselineRuntimeVersion is the runtime version that installs into the plain destination;
        /// a null or empty value turns off versioned directories both in GetDestinationDirectory
        /// and in GetDirectoriesToUninstall.
        /// </summary>
        protected CabInstaller( string cacheDirectory, string version, string language, string component, string baselineRuntimeVersion )
            : base( cacheDirectory, version, language, component )
        {
            _baselineRuntimeVersion = baselineRuntimeVersion;
            // Backup names are matched case-insensitively against bare file names in BackupFile,
            // so list entries are names, not paths; splitting is on semicolons only, so any spaces
            // stay part of each name.
            backupFileSet = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
            foreach ( var file in Settings.Default.BackupFileList.Split( new[] { ';' } ) )
            {
                backupFileSet.Add( file );
            }
        }

        public override string FileExtension
        {
            get { return "cab"; }
        }

        /// <summary>
        /// Null or empty content types are rejected; the cabinet MIME type and the generic binary
        /// type are both accepted, in any letter case.
        /// </summary>
        public override bool IsValidContentType( string contentType )
        {
            return !String.IsNullOrEmpty( contentType )
                && (
                    0 == String.Compare( contentType, "application/vnd.ms-cab-compressed", StringComparison.OrdinalIgnoreCase )
                    || 0 == String.Compare( contentType, "application/octet-stream", StringComparison.OrdinalIgnoreCase )                    
                );
        }

        /// <summary>
        /// The returned list goes straight to Utilities.ExtractCabToDirectory, both for the normal
        /// extraction into the target and for the temporary fallback extraction.
        /// </summary>
        public virtual IList<string> CabSearchPatterns
        {
            get
            {
                // By default all files are extracted
                return null;
            }
        }

        /// <summary>
        /// When true, an existing source directory is moved aside before extraction and its files
        /// are migrated into the new install; when false no move is tried, so the fallback never
        /// runs and the archive is simply extracted over the target.
        /// </summary>
        public virtual bool ShouldMigrate
        {
            get { return false; }
        }

        /// <summary>
        /// Returns Success only when extraction, any migration and the base install all succeed;
        /// every other outcome, including a non-Success base status such as a reboot code, becomes
        /// InstallError, while an empty destination throws.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSetup should never crash." )]
        public override SetupException.StatusCode InstallToDirectory( string instanceName, string installerFile, string sourceDirectory, string destinationDirectory, InstallFlavor flavor, bool isHidden )
        {
            bool success = true;
            bool tempDir = false;

            // Determine actual destination directory based on installer version..
            if ( string.IsNullOrEmpty( destinationDirectory ) ) { throw new ArgumentNullException( "destinationDirectory" ); }
            // May add a version suffix to the destination; null means the package's runtime
            // version could not be recognised.
            string actualDestinationDirectory = GetDestinationDirectory( destinationDirectory );
            if ( null == actualDestinationDirectory ) { return SetupException.StatusCode.InstallError; }
            // With no source given, an existing target is treated as the old install, so migration
            // keeps its local files.
            if ( string.IsNullOrEmpty( sourceDirectory ) && Directory.Exists( actualDestinationDirectory ) )
            {
                sourceDirectory = actualDestinationDirectory;
            }

            if ( ShouldMigrate && !String.IsNullOrEmpty( sourceDirectory ) && Directory.Exists( sourceDirectory ) )
            {
                // The backup path is the source path without trailing separators plus an
                // underscore and a new GUID, so it sits beside the source and cannot clash with an
                // earlier backup.
                string sourceBackupDirectory = String.Format( CultureInfo.InvariantCulture, "{0}_{1}", sourceDirectory.TrimEnd( Path.DirectorySeparatorChar ), Guid.NewGuid() );
                Log.WriteLog( LogLevel.Info, String.Format( CultureInfo.InvariantCulture, Messages.BackingUpSourceDirectory, sourceDirectory, sourceBackupDirectory ) );
                int dirMoveWaitInterval = 10;
                // Up to four attempts, waiting 10, 20 and then 30 seconds after the first three
                // failures; the break after a successful move ends the loop, while the catch
                // continues it.
                for ( int iter = 1; iter <= 4; ++iter )
                {
                    try
                    {
                        Directory.Move( sourceDirectory, sourceBackupDirectory );
                        // From here the source is the moved copy, which is migrated from and,
                        // once migrated, deleted.
                        sourceDirectory = sourceBackupDirectory;
                        success = true;
                    }
                    catch ( Exception e )
                    {
                        Log.WriteLog( LogLevel.Error, String.Format( CultureInfo.InvariantCulture, Messages.ErrorRenamingSourceDirectory, e.Message ) );
                        success = false;
                        if ( iter < 4 )
                        {
                            Log.WriteLog( LogLevel.Info, String.Format( System.Globalization.CultureInfo.InvariantCulture, ErrorMessages.ErrorRetryInfo, iter, ( dirMoveWaitInterval * iter ) ) );
                            Task.Delay( TimeSpan.FromSeconds( dirMoveWaitInterval * iter ) ).Wait();
                        }
                        continue;
                    }
                    break;
                }
            }

            // success is false here only when all four moves failed, since it starts true and only
            // the loop changes it.
            if ( !success )
            {
                // Failed to move the destination directory...
                // Backup the existing installation to a temp directory.
                string backupTempPath = Path.GetTempFileName();
                // GetTempFileName creates an empty file to reserve a unique name; deleting it lets
                // a directory be created at that path.
                File.Delete( backupTempPath );
                Directory.CreateDirectory( backupTempPath );
                // The archive is what gets extracted here; this temporary copy then becomes the
                // migration source and is copied over the target with overwriting in MigrateFiles.
                success = Utilities.ExtractCabToDirectory( installerFile, backupTempPath, CabSearchPatterns );
                if ( success )
                {
                    tempDir = true;
                    sourceDirectory = backupTempPath;
                }
            }
            else
            {
                // The old files now sit in the renamed backup, so the migration below copies only
                // the files that extraction did not create.
                success = Utilities.ExtractCabToDirectory( installerFile, actualDestinationDirectory, CabSearchPatterns );
            }

            if ( success )
            {
                // Migrate any local setting...
                if ( tempDir || ShouldMigrate )
                {
                    // An empty source means there was nothing old to migrate, as when the target
                    // did not exist yet.
                    if ( !string.IsNullOrEmpty( sourceDirectory ) )
                    {
                        try
                        {
                            // overwrite is true only for the temporary fallback, where the
                            // extracted files must replace what the unmovable directory holds.
                            MigrateFiles( sourceDirectory, actualDestinationDirectory, tempDir );
                        }
                        catch ( Exception e )
                        {
                            // Migrate failed: the install fails and the source folder is kept, as
                            // it may still hold local files that were not migrated.
                            Log.WriteLog( LogLevel.Warn, String.Format( CultureInfo.InvariantCulture, ErrorMessages.ErrorMigratingFiles, e.Message ) );
                            return SetupException.StatusCode.InstallError;
                        }

                        // Reached only after a complete migration; the directory migrated from,
                        // either the GUID backup or the temporary copy, is removed, and a failed
                        // delete only logs a warning.
                        Log.WriteLog( LogLevel.Info, String.Format( CultureInfo.InvariantCulture, Messages.DeletingSourceDirectory, sourceDirectory ) );
                        if ( !Utilities.DeleteFolder( sourceDirectory, true ) )
                        {
                            Log.WriteLog( LogLevel.Warn, String.Format( CultureInfo.InvariantCulture, Messages.IgnoringErrorDeletingDirectory, sourceDirectory ) );
                        }
                    }
                }
            }

            if ( success )
            {
                // The sourceDirectory passed here may already have been deleted above; only a
                // Success status from the base class counts.
                success = base.InstallToDirectory( instanceName, installerFile, sourceDirectory, actualDestinationDirectory, flavor, isHidden ) == SetupException.StatusCode.Success;
            }

            if ( !success ) { return SetupException.StatusCode.InstallError; }

            return SetupException.StatusCode.Success;
        }

        /// <summary>
        /// Uninstalls data through the base class from the configuration directory, then deletes
        /// every directory found for this component; if the base uninstall fails, it returns false
        /// without deleting anything.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSetup should never crash" )]
        public override bool UninstallFromDirectory( string instanceName, string installerFile, string destinationDirectory, InstallFlavor flavor, bool isHidden )
        {
            bool success = true;

            Log.WriteLog( LogLevel.Info, String.Format( CultureInfo.InvariantCulture, Messages.UninstallingComponentFromDirectory, ComponentName, destinationDirectory ) );

            string configDir;
            // configDir is the highest versioned sibling directory when one exists, otherwise the
            // given destination.
            var foldersToClean = GetDirectoriesToUninstall( destinationDirectory, out configDir );
            // If the configuration directory is missing, the base uninstall is skipped and success
            // stays true.
            if ( Directory.Exists( configDir ) )
            {
                // Uninstall data file only
                success = base.UninstallFromDirectory( instanceName, installerFile, configDir, flavor, isHidden );
            }

            if ( !success ) { return false; }

            // Clean destination folders for this package
            // note: don't delete backup folders
            foreach ( string folder in foldersToClean )
            {
                // Deletion failures are logged and ignored, so once the base step succeeds the
                // method returns true.
                if ( Directory.Exists( folder ) )
                {
                    Log.WriteLog( LogLevel.Info, String.Format( CultureInfo.InvariantCulture, Messages.DeletingSourceDirectory, folder ) );
                    if ( !Utilities.DeleteFolder( folder, true ) )
                    {
                        Log.WriteLog( LogLevel.Warn, String.Format( CultureInfo.InvariantCulture, Messages.IgnoringErrorDeletingDirectory, folder ) );
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Get a list of directories possibly associated with this component
        /// </summary>
        /// <returns>list of directories associated with this component</returns>
        private string[] GetDirectoriesToUninstall( string destinationDirectory, out string configurationDirectory )
        {
            var foldersToClean = new List<string>();

            Version configurationVersion = null;
            // Trailing separators are trimmed so Path.GetFileName yields the last directory name
            // and the trimmed path can prefix sibling names.
            string destDir = destinationDirectory.TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
            // Baseline package is always installed in a non-versioned directory
            if ( !string.IsNullOrEmpty( _baselineRuntimeVersion ) )
            {
                string destDirShortName = Path.GetFileName( destDir );
                DirectoryInfo destDirParent = Directory.GetParent( destDir );
                // With no last name or no parent directory, no siblings can be scanned, so only
                // the destination itself is listed and a warning is logged.
                if ( string.IsNullOrEmpty( destDirShortName ) || ( null == destDirParent ) )
                {
                    foldersToClean.Add( destinationDirectory );
                    Log.WriteLog( LogLevel.Warn, string.Format( System.Globalization.CultureInfo.InvariantCulture, ErrorMessages.ErrorDeletingDirectory, destinationDirectory, string.Empty ) );
                }
                else
                {
                    // The wildcard also matches unrelated names sharing the prefix, such as
                    // C:\Rtools for C:\R; the checks below keep only the exact directory and
                    // dotted major.minor suffixes.
                    string[] installedDirs = Directory.GetDirectories( destDirParent.FullName, destDirShortName + "*" );
                    foreach ( var installedDir in installedDirs )
                    {
                        // The exact directory is recorded in its original, untrimmed form.
                        if ( string.Compare( installedDir, destDir, StringComparison.OrdinalIgnoreCase ) == 0 )
                        {
                            foldersToClean.Add( destinationDirectory );
                        }
                        else
                        {
                            // Might be a versioned package
                            string postfix = installedDir.Substring( destDir.Length );
                            Version v;
                            // Example: for C:\R, C:\R.4.1 gives postfix ".4.1", which parses as
                            // 4.1 with Build and Revision of -1 and is kept; C:\R.4.1.2 has Build
                            // 2 and C:\Rtools lacks the dot, so both are skipped.
                            if ( postfix.StartsWith( ".", StringComparison.OrdinalIgnoreCase )
                                && System.Version.TryParse( postfix.Substring( 1 ), out v )
                                && -1 == v.Build && -1 == v.Revision )
                            {
                                // Make sure it is possible to retrieve highest version available
                                if ( null == configurationVersion ) { configurationVersion = v; }
                                else if ( configurationVersion < v ) { configurationVersion = v; }
                                foldersToClean.Add( installedDir + Path.DirectorySeparatorChar );
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a baseline only the given directory is removed, and it also serves as
                // the configuration directory.
                foldersToClean.Add( destinationDirectory );
            }

            if ( null == configurationVersion )
            {
                // unversioned or baseline package
                configurationDirectory = destinationDirectory;
            }
            else
            {
                // Example: C:\R with highest version 4.1 gives C:\R.4.1\, the form install wrote
                // into %DESTDIR% entries.
                configurationDirectory = destDir + '.' + configurationVersion.ToString() + Path.DirectorySeparatorChar;
            }

            return foldersToClean.ToArray();
        }

        /// <summary>
        /// Copies the tree under sourceDir into destDir recursively, creating missing directories.
        /// Without overwrite, files already in destDir are kept and only absent ones are copied;
        /// with overwrite every file is replaced. Exceptions propagate to InstallToDirectory, which
        /// then fails the install.
        /// </summary>
        private void MigrateFiles( string sourceDir, string destDir, bool overwrite )
        {
            DirectoryInfo source = new DirectoryInfo( sourceDir );
            FileInfo[] sourceFiles = source.GetFiles();
            DirectoryInfo[] sourceFolders = source.GetDirectories();

            if ( !Directory.Exists( destDir ) )
            {
                Directory.CreateDirectory( destDir );
            }

            // Copy over files
            foreach ( FileInfo sourceFile in sourceFiles )
            {
                string sourceFilePath = Path.Combine( sourceDir, sourceFile.Name );
                string destFilePath = Path.Combine( destDir, sourceFile.Name );
                // Listed files are backed up before they can change: with overwrite the target
                // copy about to be replaced, otherwise the old source copy, in both cases into
                // destDir.
                BackupFile( overwrite ? destFilePath : sourceFilePath, destDir );
                if ( overwrite || !File.Exists( destFilePath ) )
                {
                    if ( Utilities.RobustFileCopy( sourceFilePath, destFilePath, overwrite ) )
                    {
                        // A true result from Utilities.RobustFileCopy sets IsRebootRequired;
                        // nothing here clears it.
                        IsRebootRequired = true;
                    }
                }
            }

            // Copy over subdirectories recursively
            foreach ( DirectoryInfo sourceFolder in sourceFolders )
            {
                MigrateFiles( Path.Combine( sourceDir, sourceFolder.Name ),
                              Path.Combine( destDir, sourceFolder.Name ), overwrite );
            }
        }

        /// <summary>
        /// Copies a file only when its bare name is in the backup list and it exists, into the
        /// given directory under its name plus an underscore and a local timestamp to the second.
        /// File.Copy does not overwrite, so a second backup of the same file within the same second
        /// throws.
        /// </summary>
        private void BackupFile( string fullFileName, string destinationDirectory )
        {
            string fileName = Path.GetFileName( fullFileName );
            if ( backupFileSet.Contains( fileName ) && File.Exists( fullFileName ) )
            {
                string backupFullFile = Path.Combine( destinationDirectory, string.Format( CultureInfo.InvariantCulture, "{0}_{1}", fileName, DateTime.Now.ToString( "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture ) ) );
                Log.WriteLog( LogLevel.Info, String.Format( CultureInfo.InvariantCulture, Messages.BackingUpFile, fullFileName, backupFullFile ) );
                File.Copy( fullFileName, backupFullFile );
            }
        }

        /// <summary>
        /// Example: with baseline "4.0", destination C:\R\ and RuntimeVersion "4.1", the result is
        /// C:\R.4.1\; with RuntimeVersion "4.0" in any case, or with no baseline, C:\R\ is returned
        /// unchanged.
        /// </summary>
        protected string GetDestinationDirectory( string destinationDirectory )
        {
            if ( string.IsNullOrEmpty( destinationDirectory ) ) { return destinationDirectory; }

            string runtimeVersion = this.RuntimeVersion;
            // With a baseline set, an unknown runtime version is an error, and null makes
            // InstallToDirectory fail; without a baseline, a null runtime version is accepted.
            if ( null == runtimeVersion && !string.IsNullOrEmpty( _baselineRuntimeVersion ) )
            {
                Log.WriteLog( LogLevel.Error, String.Format( CultureInfo.InvariantCulture, Messages.ErrorRecognizingPackage, ComponentName, Version ) );
                return null;
            }

            if ( !string.IsNullOrEmpty( runtimeVersion ) && !string.IsNullOrEmpty( _baselineRuntimeVersion ) &&
                string.Compare( runtimeVersion, _baselineRuntimeVersion, StringComparison.OrdinalIgnoreCase ) != 0 )
            {
                // The trailing separator is trimmed before the dot is added and then appended
                // again, giving the versioned form that GetDirectoriesToUninstall looks for.
                return destinationDirectory.TrimEnd( Path.DirectorySeparatorChar ) + '.' + runtimeVersion + Path.DirectorySeparatorChar;
            }

            return destinationDirectory;
        }

        private readonly HashSet<string> backupFileSet;
        private readonly string _baselineRuntimeVersion;
    }
}
