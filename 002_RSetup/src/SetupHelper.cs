/*
 * Parses a setup command line into typed settings, then carries out one setup action for one named
 * component. The actions are checking a download link, checking or filling a local cache, checking
 * install media, installing and uninstalling. Initialize must run first: it regroups the raw
 * arguments, fills the fields marked with Argument through ArgumentHelper, validates and
 * normalizes them, and settles the download address. Execute then reads those same fields,
 * prepares the cache folder, picks the matching Installer through GetInstallerFromComponentName
 * and dispatches on the action. Failures surface as SetupException with a status code, and a
 * normal return tells the caller whether a reboot is needed.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using RSetup.Installers;

namespace RSetup
{
    /// <summary>
    /// One instance holds the state of a single run: Initialize writes the fields and rewrites
    /// several of them in normalized form, and Execute reads them back and fills cacheDir itself
    /// when none was given.
    /// </summary>
    public class SetupHelper
    {
        /// <summary>
        /// The action is the first command-line token without its slash, matched
        /// case-insensitively, so "/install" and "/Install" both select Install.
        /// </summary>
        public enum Action
        {
            CheckUrl,
            CheckCache,
            CheckMedia,
            Download,
            Install,
            Uninstall
        }

        /// <summary>
        /// Stays null unless the very first argument names an Action; while it is null Initialize
        /// ignores every later argument and finally throws ShowUsage.
        /// </summary>
        [Argument("action")]
        private Action? action;

        [Argument("sourcedir")]
        private readonly string sourceDir;

        /// <summary>
        /// Required for Install and Uninstall; when given, Initialize replaces it with the result
        /// of Utilities.EnsureDirectoryName.
        /// </summary>
        [Argument("destdir")]
        private string destDir;

        /// <summary>
        /// Required only for CheckMedia; for Install it is an optional place to look for the
        /// installer file before downloading.
        /// </summary>
        [Argument("mediadir")]
        private string mediaDir;

        [Argument("component")]
        private readonly string componentName;

        /// <summary>
        /// Arrives as a language name and is replaced in Initialize by the decimal text of the
        /// number Utilities.GetLcidFromLanguage returns.
        /// </summary>
        [Argument("language")]
        private string language;

        /// <summary>
        /// Normalized in Initialize to four dotted parts before any installer sees it.
        /// </summary>
        [Argument("version")]
        private string version;

        [Argument("instance")]
        private readonly string instanceName;

        /// <summary>
        /// Optional; Execute falls back to Utilities.RetrieveDefaultCacheDirectory for the actions
        /// that use the cache.
        /// </summary>
        [Argument("cachedir")]
        private string cacheDir;

        [Argument("logfile")]
        private readonly string logFile;

        /// <summary>
        /// Switch arguments like this one are set to true just by being present; /client and
        /// /server together are rejected in Initialize.
        /// </summary>
        [Argument("client")]
        private readonly bool isClient;

        [Argument("server")]
        private readonly bool isServer;

        /// <summary>
        /// Parsed in Execute as an InstallFlavor name and, when given, overrides /client and
        /// /server.
        /// </summary>
        [Argument("installFlavor")]
        private readonly string installFlavor;

        [Argument("quiet")]
        private readonly bool isQuiet;

        /// <summary>
        /// Besides asking for binding after an install of the "SRO" component, this switch also
        /// stops Install from skipping a destination folder that is already bound.
        /// </summary>
        [Argument("bind")]
        private readonly bool shouldBind;

        [Argument("unbind")]
        private readonly bool shouldUnbind;

        /// <summary>
        /// When set, no action may fall back to the network: CheckUrl always fails, a missing cache
        /// file is never downloaded, and an outdated cache file is accepted.
        /// </summary>
        [Argument("offline")]
        private readonly bool isOffline;

        /// <summary>
        /// Cut to major.minor in Initialize and handed only to the installers whose constructors
        /// take it.
        /// </summary>
        [Argument("baselineRuntimeVersion")]
        private string baselineRuntimeVersion;

        /// <summary>
        /// Has no Argument attribute; it is passed to every DownloadToCache call and set to false
        /// when the address comes from the registry.
        /// </summary>
        private bool ignoreSigning;
        /// <summary>
        /// Has no Argument attribute; when non-empty, Initialize turns it into _downloadUri.
        /// </summary>
        private string _downloadUrl;
        /// <summary>
        /// Effective download address: taken from _downloadUrl, else from the per-component
        /// registry value, else (in CheckCache only) from the installer's own DownloadUrl.
        /// </summary>
        private Uri _downloadUri;

        [SuppressMessage(
            "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public void Initialize(string[] args)
        {
            // CleanupArgs first rejoins values that were split at spaces, so a path containing
            // spaces reaches the loop as one element.
            args = CleanupArgs(args);
            for (var i = 0; i < args.Length; i++)
            {
                // Every element the loop inspects must start with "/"; values are consumed by the
                // ++i below and never reach this test, so only a stray bare word ends in
                // ShowUsage.
                if (args[i].StartsWith("/", StringComparison.Ordinal))
                {
                    var argument = args[i].TrimStart('/');
                    {
                        Action parsedAction;
                        // The action is read from index 0 only; if that element is not an Action
                        // name, action stays null and the branch for later arguments never runs.
                        if ((i == 0)
                            && Enum.TryParse(argument, true, out parsedAction))
                        {
                            action = parsedAction;
                        }

                        if (i > 0 && action != null)
                        {
                            if (ArgumentHelper.IsValidArgument(argument))
                            {
                                // Switches take no value and are simply set to true; all other
                                // arguments take the following element as their value.
                                if (ArgumentHelper.IsSwitchArgument(argument))
                                {
                                    ArgumentHelper.SetArgumentValue(argument, this, true);
                                }
                                else
                                {
                                    // Example: "/install /destdir C:\R" reaches i = 1, stores
                                    // "C:\R" and moves i to 2, so the loop resumes after the
                                    // value; a value argument in last place has nothing to take
                                    // and gives ShowUsage.
                                    if (i < (args.Length - 1))
                                    {
                                        ArgumentHelper.SetArgumentValue(argument, this, args[++i]);
                                    }
                                    else
                                    {
                                        throw new SetupException(
                                            SetupException.StatusCode.ShowUsage);
                                    }
                                }
                            }
                            else
                            {
                                // An unknown argument name aborts at once, unlike the checks
                                // further down, which only collect errors before one final throw.
                                Log.WriteLog(
                                    LogLevel.Error,
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        Properties.ErrorMessages.InvalidArgument,
                                        argument));
                                throw new SetupException(
                                    SetupException.StatusCode.MissingOrInvalidArgs);
                            }
                        }
                    }
                }
                else
                {
                    throw new SetupException(SetupException.StatusCode.ShowUsage);
                }
            }

            // The two flavor switches exclude each other, and this is checked before any
            // required-argument validation.
            if (isClient && isServer)
            {
                throw new SetupException(SetupException.StatusCode.MissingOrInvalidArgs);
            }

            if (action != null)
            {
                // The Uri constructor throws UriFormatException for text that is not an absolute
                // URI, and that exception is not a SetupException.
                if (!string.IsNullOrEmpty(_downloadUrl))
                {
                    _downloadUri = new Uri(_downloadUrl);
                }

                // Collects failures so that every missing or invalid argument is logged before the
                // single throw below.
                var error = false;
                // This condition lists every Action value, so the component, version and language
                // checks apply to every parsed action.
                if (action == SetupHelper.Action.CheckUrl ||
                    action == SetupHelper.Action.CheckCache ||
                    action == SetupHelper.Action.CheckMedia ||
                    action == SetupHelper.Action.Download ||
                    action == SetupHelper.Action.Install ||
                    action == SetupHelper.Action.Uninstall)
                {
                    // A non-empty component name is required; the registry lookup at the end of
                    // Initialize relies on it.
                    if (string.IsNullOrEmpty(componentName))
                    {
                        Log.WriteLog(
                            LogLevel.Info,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.MissingRequiredArgument,
                                ArgumentHelper.GetArgumentName(nameof(componentName))));
                        error = true;
                    }

                    if (!string.IsNullOrEmpty(version))
                    {
                        Version parsedVersion;
                        if (Version.TryParse(version, out parsedVersion))
                        {
                            // Pads a two- or three-part version to four parts, so "9.3" and
                            // "9.3.0" become 9.3.0.0. Later code then always sees the same four-part
                            // form, e.g. in cache file names built by the installers.
                            if (parsedVersion.Revision < 0)
                            {
                                parsedVersion = new Version(
                                    parsedVersion.Major, parsedVersion.Minor, Math.Max(parsedVersion.Build, 0), 0);
                            }
                            version = parsedVersion.ToString(4);
                        }
                        else
                        {
                            Log.WriteLog(
                                LogLevel.Error,
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    Properties.ErrorMessages.InvalidVersionNumber,
                                    version));
                            error = true;
                        }
                    }
                    else
                    {
                        Log.WriteLog(
                            LogLevel.Info,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.MissingRequiredArgument,
                                ArgumentHelper.GetArgumentName(nameof(version))));
                        error = true;
                    }

                    if (!string.IsNullOrEmpty(language))
                    {
                        // Any positive result counts as a valid language; zero or below is treated
                        // as unknown.
                        var parsedLanguage = Utilities.GetLcidFromLanguage(language);
                        if (parsedLanguage > 0)
                        {
                            language = parsedLanguage.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            Log.WriteLog(
                                LogLevel.Error,
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    Properties.ErrorMessages.InvalidLanguage,
                                    language));
                            error = true;
                        }
                    }
                    else
                    {
                        Log.WriteLog(
                            LogLevel.Warn,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.MissingRequiredArgument,
                                ArgumentHelper.GetArgumentName(nameof(language))));
                        error = true;
                    }
                }

                // The destination folder is checked only for Install and Uninstall but normalized
                // for any action that supplies it.
                if (string.IsNullOrEmpty(destDir))
                {
                    if (action == SetupHelper.Action.Install ||
                        action == SetupHelper.Action.Uninstall)
                    {
                        Log.WriteLog(
                            LogLevel.Warn,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.MissingRequiredArgument,
                                ArgumentHelper.GetArgumentName(nameof(destDir))));
                        error = true;
                    }
                }
                else
                {
                    destDir = Utilities.EnsureDirectoryName(destDir);
                }

                // The media folder follows the same pattern, required only by CheckMedia.
                if (string.IsNullOrEmpty(mediaDir))
                {
                    if (action == SetupHelper.Action.CheckMedia)
                    {
                        Log.WriteLog(
                            LogLevel.Warn,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.MissingRequiredArgument,
                                ArgumentHelper.GetArgumentName(nameof(mediaDir))));
                        error = true;
                    }
                }
                else
                {
                    mediaDir = Utilities.EnsureDirectoryName(mediaDir);
                }

                if (!string.IsNullOrEmpty(baselineRuntimeVersion))
                {
                    Version parsedVersion;
                    if (Version.TryParse(baselineRuntimeVersion, out parsedVersion))
                    {
                        baselineRuntimeVersion = parsedVersion.ToString(2);
                    }
                    else
                    {
                        Log.WriteLog(
                            LogLevel.Error,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.InvalidVersionNumber,
                                baselineRuntimeVersion));
                    }
                }

                // All collected problems end in one MissingOrInvalidArgs exception.
                if (error)
                {
                    throw new SetupException(SetupException.StatusCode.MissingOrInvalidArgs);
                }
            }
            else
            {
                // No recognized action means the command line cannot be used, so the usage text is
                // requested.
                throw new SetupException(SetupException.StatusCode.ShowUsage);
            }

            // The OR adds TLS 1.1 and 1.2 to the process-wide protocol set without removing
            // protocols already enabled; it applies to every later web request in the process,
            // including the header checks and downloads in Execute.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Without an explicit address, a per-component registry value under the current user
            // is consulted; its name is the upper-cased component name plus "_DownloadUrl", so
            // component "mro" reads "MRO_DownloadUrl".
            if (_downloadUri == null)
            {
                
                var baseKey = @"HKCU\SOFTWARE\Microsoft\RSetup";
                var compKey = string.Format(CultureInfo.InvariantCulture, "{0}_DownloadUrl", componentName.ToUpperInvariant());
                if (!string.IsNullOrEmpty(Utilities.GetRegistryValue(baseKey, compKey)))
                {
                    _downloadUri = new Uri(Utilities.GetRegistryValue(baseKey, compKey));
                    // An address taken from the registry is always downloaded with ignoreSigning
                    // false.
                    ignoreSigning = false;
                }
            }
        }

        [SuppressMessage(
            "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Should only throw setup-related exceptions")]
        [SuppressMessage(
            "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public bool Execute(string preamble)
        {
            Installer installer = null;

            // The preamble is logged only when a log file is named; the version line below is
            // written in either case.
            if (!string.IsNullOrEmpty(logFile))
            {
                Log.Open(logFile);
                Log.WriteLog(LogLevel.Info, preamble);
            }

            Log.WriteLog(
                LogLevel.Info,
                string.Format(
                    CultureInfo.InvariantCulture,
                    Properties.Messages.RsetupVersion,
                    Assembly.GetExecutingAssembly().GetName().Version.ToString()));

            // Sql is the flavor used when neither installFlavor nor /client nor /server was given.
            var flavor = InstallFlavor.Sql;

            // Only the actions that read or write the cache settle cacheDir; for CheckUrl and
            // CheckMedia it is passed to the installer exactly as given, possibly null.
            if (action == SetupHelper.Action.CheckCache ||
                action == SetupHelper.Action.Download ||
                action == SetupHelper.Action.Install ||
                action == SetupHelper.Action.Uninstall)
            {
                if (string.IsNullOrEmpty(cacheDir))
                {
                    cacheDir = Utilities.RetrieveDefaultCacheDirectory();
                }

                // Checked again after the fallback, because the default lookup may also yield
                // nothing.
                if (string.IsNullOrEmpty(cacheDir))
                {
                    Log.WriteLog(
                        LogLevel.Error,
                        Properties.ErrorMessages.NoCacheDirectorySpecified);
                    throw new SetupException(
                        SetupException.StatusCode.CacheError);
                }

                // The folder is created on demand; any failure while creating it is logged and
                // turned into CacheError.
                cacheDir = Utilities.EnsureDirectoryName(cacheDir);
                if (!Directory.Exists(cacheDir))
                {
                    Log.WriteLog(
                        LogLevel.Info,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Properties.ErrorMessages.CreatingCacheFolder,
                            cacheDir));
                    try
                    {
                        Directory.CreateDirectory(cacheDir);
                    }
                    catch (Exception error)
                    {
                        Log.WriteLog(
                            LogLevel.Error,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.UnableToCreate,
                                cacheDir,
                                error.Message));
                        throw new SetupException(
                            SetupException.StatusCode.CacheError);
                    }
                }
            }

            // Built only after the cache folder is settled, so the installer receives the final
            // cacheDir and the version and language already normalized by Initialize.
            installer = GetInstallerFromComponentName(
                cacheDir, version, language, componentName, baselineRuntimeVersion);
            // Null means no installer's ComponentName matched the requested component.
            if (installer == null)
            {
                Log.WriteLog(
                    LogLevel.Error,
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Properties.ErrorMessages.InvalidComponentName,
                        componentName));
                throw new SetupException(
                    SetupException.StatusCode.MissingOrInvalidArgs);
            }

            if (!string.IsNullOrEmpty(installFlavor))
            {
                // This Enum.TryParse overload is case-sensitive, so the flavor must match an
                // InstallFlavor name exactly.
                if (!Enum.TryParse(installFlavor, out flavor))
                {
                    Log.WriteLog(
                        LogLevel.Error,
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Properties.ErrorMessages.InvalidArgument,
                            installFlavor));
                    throw new SetupException(
                        SetupException.StatusCode.MissingOrInvalidArgs);
                }
            }
            else
            {
                // The switches matter only when no explicit flavor was given.
                if (isClient)
                {
                    flavor = InstallFlavor.Client;
                }
                else if (isServer)
                {
                    flavor = InstallFlavor.Server;
                }
            }

            switch (action)
            {
                case SetupHelper.Action.CheckUrl:
                    // With /offline the || short-circuits, so the link is never contacted and the
                    // check fails with the installer's FwlinkId.
                    if (isOffline || !installer.IsValidDownload(_downloadUri))
                    {
                        throw new SetupException(installer.FwlinkId);
                    }

                    break;
                case SetupHelper.Action.CheckCache:
                    // A missing cache file always fails this check, whether or not /offline is
                    // set.
                    if (Utilities
                        .FileExists(installer.CacheFile))
                    {
                        // The component's own address is used when neither the command line nor
                        // the registry supplied one.
                        if (_downloadUri == null)
                        {
                            _downloadUri = installer.DownloadUrl;
                        }

                        var strLastMod = Utilities.GetWebHeaderValue(_downloadUri, "Last-Modified");
                        // When the server reports no Last-Modified header, the cached file is
                        // accepted after a log entry.
                        if (string.IsNullOrEmpty(strLastMod))
                        {
                            Log.WriteLog(
                              LogLevel.Info,
                              string.Format(
                                  CultureInfo.InvariantCulture,
                                  Properties.ErrorMessages.LastModifiedHeaderValueNotFound,
                                  _downloadUri));
                        }
                        else
                        {
                            DateTime lastMod;
                            // The header is parsed with the invariant culture and adjusted to UTC,
                            // so it is compared on the same time base as GetLastWriteTimeUtc
                            // below.
                            if (DateTime.TryParse(strLastMod, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastMod))
                            {
                                // Example: a cache file last written an hour before the server's
                                // Last-Modified time counts as expired; online that is a
                                // CacheError, while with /offline it is only logged.
                                if (File.GetLastWriteTimeUtc(installer.CacheFile) < lastMod)
                                {
                                    if (!isOffline)
                                    {
                                        Log.WriteLog(
                                            LogLevel.Warn,
                                            string.Format(
                                                CultureInfo.InvariantCulture,
                                                Properties.ErrorMessages.CacheFileExpired,
                                                installer.CacheFile));
                                        throw new SetupException(
                                            SetupException.StatusCode.CacheError);
                                    }
                                    else
                                    {
                                        Log.WriteLog(
                                           LogLevel.Info,
                                           string.Format(
                                               CultureInfo.InvariantCulture,
                                               Properties.ErrorMessages.CacheFileExpiredIgnoringOffline,
                                               installer.CacheFile));
                                    }
                                }
                                else
                                {
                                    Log.WriteLog(
                                        LogLevel.Info,
                                        string.Format(
                                            CultureInfo.InvariantCulture,
                                            Properties.ErrorMessages.CacheFileFound,
                                            installer.CacheFile));
                                }
                            }
                            else
                            {
                                // A header that cannot be parsed as a date leaves the cached file
                                // accepted.
                                Log.WriteLog(
                                    LogLevel.Info,
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        Properties.ErrorMessages.FailedToParseLastModifiedHeaderValue,
                                        installer.CacheFile));
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog(
                            LogLevel.Warn,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.CacheFileNotFound,
                                installer.CacheFile));
                        throw new SetupException(
                            SetupException.StatusCode.CacheError);
                    }

                    break;
                case SetupHelper.Action.CheckMedia:
                    // Initialize guarantees mediaDir is non-empty for this action.
                    var mediaFile = Path.Combine(mediaDir, installer.FileName);
                    if (!Utilities.FileExists(mediaFile))
                    {
                        Log.WriteLog(
                            LogLevel.Warn,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.ErrorMessages.MediaFileNotFound,
                                mediaFile));
                        throw new SetupException(
                            SetupException.StatusCode.MediaError);
                    }

                    break;
                case SetupHelper.Action.Download:
                    // An existing cache file is used as is and never refreshed here; only a
                    // missing one is downloaded.
                    if (!Utilities.FileExists(
                        installer.CacheFile))
                    {
                        // With /offline the download is never attempted and the missing file fails
                        // the action with the installer's FwlinkId.
                        if (isOffline ||
                            !installer.DownloadToCache(
                            _downloadUri, installer.CacheFile, ignoreSigning))
                        {
                            throw new SetupException(installer.FwlinkId);
                        }
                    }
                    else
                    {
                        Log.WriteLog(
                            LogLevel.Info,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Properties.Messages.FoundInCache,
                                installer.CacheFile));
                    }

                    break;
                case SetupHelper.Action.Install:
                    // Without /bind, a destination folder that is already bound is left alone; the
                    // break skips all install steps and Execute returns the reboot flag.
                    if (!shouldBind && Utilities.IsFolderBound(destDir))
                    {
                        Log.WriteLog(
                            LogLevel.Info,
                            string.Format(CultureInfo.InvariantCulture,
                                          Properties.Messages.SkipInstallOnModern, destDir));
                        break;
                    }

                    // The media folder is an optional first source; when it is absent or lacks the
                    // file, the download path below still applies.
                    if (!string.IsNullOrEmpty(mediaDir))
                    {
                        var mediaPath = Path.Combine(mediaDir, installer.FileName);
                        Log.WriteLog(
                            LogLevel.Info,
                            string.Format(CultureInfo.InvariantCulture,
                                          Properties.Messages.SearchingForInstallerInMediaDirectory,
                                          mediaPath));
                        
                        // Comparing the two paths as Uri values keeps the file from being copied
                        // onto itself when the media folder is the cache folder; the Uri
                        // constructor needs absolute paths here.
                        var path = new Uri(mediaPath);
                        var cacheFile = new Uri(installer.CacheFile);
                        if (Utilities.FileExists(mediaPath) &&
                            path != cacheFile)
                        {
                            // The old cache file is removed first because File.Copy without an
                            // overwrite flag throws when the target exists; if the delete fails,
                            // that copy throws and the action ends with the installer's FwlinkId.
                            if (Utilities.FileExists(
                                installer.CacheFile))
                            {
                                try
                                {
                                    Log.WriteLog(
                                        LogLevel.Info,
                                        string.Format(
                                            CultureInfo.InvariantCulture,
                                            Properties.Messages.DeletingCacheFile,
                                            installer.CacheFile));
                                    File.Delete(
                                        installer.CacheFile);
                                }
                                catch (Exception error)
                                {
                                    Log.WriteLog(
                                        LogLevel.Warn,
                                        string.Format(
                                            CultureInfo.InvariantCulture,
                                            Properties.ErrorMessages.UnableToDeleteCacheFile,
                                            installer.CacheFile,
                                            error.Message));
                                }
                            }

                            try
                            {
                                Log.WriteLog(
                                    LogLevel.Info,
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        Properties.Messages.CopyingInstallerToCache,
                                        mediaPath,
                                        installer.CacheFile));
                                File.Copy(
                                    mediaPath,
                                    installer.CacheFile);
                            }
                            catch (Exception error)
                            {
                                Log.WriteLog(
                                    LogLevel.Error,
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        Properties.ErrorMessages.ErrorCopyingInstallerToCache,
                                        error.Message));
                                throw new SetupException(
                                    installer.FwlinkId);
                            }
                        }
                        else
                        {
                            // A missing media file is only a warning; the cache check below then
                            // decides whether to download.
                            Log.WriteLog(LogLevel.Warn,
                                string.Format(
                                    CultureInfo.InvariantCulture,
                                    Properties.ErrorMessages.InstallerNotFoundInMediaDirectory,
                                    mediaPath));
                        }
                    }

                    // Reached whether or not media was used, so the cache file is downloaded if it
                    // still does not exist.
                    if (!Utilities.FileExists(
                        installer.CacheFile))
                    {
                        if (isOffline ||
                            !installer.DownloadToCache(
                            _downloadUri, installer.CacheFile, ignoreSigning))
                        {
                            throw new SetupException(installer.FwlinkId);
                        }
                    }

                    // A status of zero means success; any other value is carried out as the
                    // exception's status.
                    var status = installer.InstallToDirectory(
                        instanceName,
                        installer.CacheFile, sourceDir, destDir,
                        flavor, isQuiet);
                    if (status == 0)
                    {
                        // Binding is attempted only for the "SRO" component with /bind; because of
                        // short-circuiting, BindInstance is not called otherwise.
                        if (shouldBind &&
                            string.Equals(componentName, "SRO", StringComparison.OrdinalIgnoreCase) &&
                            !installer.BindInstance(destDir))
                        {
                            throw new SetupException(
                                    SetupException.StatusCode.InstallError);
                        }
                    }
                    else
                    {
                        throw new SetupException(status);
                    }

                    break;
                case SetupHelper.Action.Uninstall:
                    // Uninstall reports success as a bool and maps any failure to UninstallError.
                    if (installer.UninstallFromDirectory(
                        instanceName,
                        installer.CacheFile, destDir,
                        flavor, isQuiet))
                    {
                        // Unbinding mirrors binding: only for "SRO" with /unbind, and only after a
                        // successful uninstall.
                        if (shouldUnbind && 
                            string.Equals(componentName, "SRO", StringComparison.OrdinalIgnoreCase) &&
                            !installer.UnbindInstance(destDir))
                        {
                            throw new SetupException(
                                    SetupException.StatusCode.UninstallError);
                        }
                    }
                    else
                    {
                        throw new SetupException(
                            SetupException.StatusCode.UninstallError);
                    }

                    break;
                default:
                    break;
            }

            // Execution reaches this point only when the action succeeded or Install was skipped
            // for a bound folder; every failure has thrown.
            return installer.IsRebootRequired;
        }

        internal static Installer GetInstallerFromComponentName(
            string cacheDirectory, string version, string language, string componentName, string baselineRuntimeVersion)
        {
            // Each call constructs one of every installer and keeps the one whose ComponentName
            // equals the request, ignoring case; SingleOrDefault yields null for no match and
            // throws InvalidOperationException if two installers share a name. Only four
            // constructors take baselineRuntimeVersion.
            return new Installer[]
            {
                new AsOleDbInstaller(cacheDirectory, version, language),
                new CoreRuntimeInstaller(cacheDirectory, version, language),
                new MlmInstaller(cacheDirectory, version, language),
                new MpiInstaller(cacheDirectory, version, language),
                new MroInstaller(cacheDirectory, version, language),
                new MroPackagesInstaller(cacheDirectory, version, language),
                new MklInstaller(cacheDirectory, version, language),
                new RtvsInstaller(cacheDirectory, version, language),
                new SroInstaller(cacheDirectory, version, language, baselineRuntimeVersion),
                new SrsInstaller(cacheDirectory, version, language, baselineRuntimeVersion),
                new VcrtInstaller(cacheDirectory, version, language),
                new SpoInstaller(cacheDirectory, version, language, baselineRuntimeVersion),
                new SpsInstaller(cacheDirectory, version, language, baselineRuntimeVersion),
                new DeployrAPIinstaller(cacheDirectory, version, language),
                new DeployrBackEndInstaller(cacheDirectory, version, language)
            }.SingleOrDefault(i => StringComparer.OrdinalIgnoreCase.Equals(componentName, i.ComponentName));
        }

        /// <summary>
        /// Rejoins values that arrived split at spaces. Example: elements "/destdir", "C:\My Dir\""
        /// and "/quiet": "C:\My" is added, its second part "Dir\" is appended to give "C:\My Dir\",
        /// and "/quiet" ends the joining.
        /// </summary>
        private static string[] CleanupArgs(string[] args)
        {
            var newList = new List<string>(args.Length);

            var space = new char[] { ' ' };
            var quote = new char[] { '"' };
            // Set once an element contained a space and stays set, across elements too, until a
            // part starting with "/" appears; until then every following part is joined to the
            // last entry.
            var foundQuote = false;

            foreach (var str in args)
            {
                // Splitting on single spaces keeps empty parts from runs of spaces; joining them
                // restores the spacing inside the value.
                var parts = str.Split(space);
                for (var i = 0; i < parts.Length; i++)
                {
                    // Only trailing quotes are removed, so a quote left at the end of a value by
                    // the command line is dropped.
                    var nextPart = parts[i].TrimEnd(quote);

                    if (foundQuote)
                    {
                        // A part starting with "/" is taken as the next argument name and ends the
                        // joining.
                        if (nextPart.StartsWith("/", StringComparison.Ordinal))
                        {
                            newList.Add(nextPart);
                            foundQuote = false;
                        }
                        else
                        {
                            // Appends the part to the previous entry with one space, rebuilding
                            // the value as typed.
                            newList[newList.Count - 1] =
                                string.Concat(newList[newList.Count - 1], " ", nextPart);
                        }
                    }
                    else
                    {
                        newList.Add(nextPart);
                        // An element that contains a space starts joining, so the parts that
                        // follow are glued back onto it.
                        if (parts.Length > 1)
                        {
                            foundQuote = true;
                        }
                    }
                }
            }

            return newList.ToArray();
        }
    }
}
