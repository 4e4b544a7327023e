using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace RSetup
{
    /// <summary>
    /// Base class for installer modules such as SQL Express
    /// </summary>
    public abstract class Installer
    {
        /// <summary>
        /// Installer specific configuration node
        /// </summary>
        private readonly XmlNode configNode;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="cacheDirectory">Directory for download cache</param>
        /// <param name="version">Package version to download</param>
        /// <param name="language">Language LCID to download</param>
        /// <param name="component">Name of component</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Rsetup should not crash")]
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Parsing an XML document")]
        protected Installer(string cacheDirectory, string version, string language, string component)
        {
            CacheDirectory = cacheDirectory;
            Version = version;
            Language = language;
            ComponentName = component;
            // Derived installers set this when their install needs a reboot, and it starts false.
            IsRebootRequired = false;

            // Find installer specific configuration
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(Properties.Resources.Installers);
                // The component name is lowercased before lookup, so name attributes in the
                // configuration must be lowercase. A load failure or a missing entry leaves
                // configNode null, and every method that needs the configuration then logs an
                // error and fails instead of the constructor throwing.
                configNode = doc.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "/installers/installer[@name='{0}']", ComponentName.ToLower(CultureInfo.InvariantCulture)));
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorLoadingInstallerConfiguration, e.Message));
            }
        }

        #region Abstract Members and Properties

        /// <summary>
        /// Installer file extension
        /// </summary>
        public abstract string FileExtension { get; }

        /// <summary>
        /// Checks if the content type received during download is valid
        /// </summary>
        /// <param name="contentType">Content type to verify</param>
        /// <returns>True if content type is as expected</returns>
        public abstract bool IsValidContentType(string contentType);

        #endregion

        #region Public Properties

        /// <summary>
        /// Name of component, such as "SqlExpress"
        /// </summary>
        public string ComponentName { get; private set; }

        /// <summary>
        /// FwLink ID
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Fwlink", Justification = "Fwlink is a thing")]
        public int FwlinkId
        {
            // Search for fwlink ID using product version as the key
            get
            {
                // -1 is returned when there is no configuration or no fwlink for this version.
                int ret = -1;
                if (configNode != null)
                {
                    // Find the fwlink for the product version to download
                    string fwlinkPath = string.Format(CultureInfo.InvariantCulture, "fwlinks/fwlink[@version='{0}']", Version);
                    XmlNode fwlinkNode = configNode.SelectSingleNode(fwlinkPath);

                    if (fwlinkNode != null)
                    {
                        // A matching fwlink element whose id is missing or not numeric makes
                        // int.Parse throw, because GetAttribute returns an empty string for a
                        // missing attribute.
                        ret = int.Parse(((XmlElement)fwlinkNode).GetAttribute("id"), CultureInfo.InvariantCulture);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Filename of package in cache
        /// </summary>
        public string CacheFile
        {
            get { return Path.Combine(CacheDirectory, FileName); }
        }

        /// <summary>
        /// URL to download installer for specific language
        /// </summary>
        public Uri DownloadUrl
        {
            // The format receives the fwlink id as {0} and the language as {1}. With no matching
            // fwlink the id is formatted as -1.
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, Properties.Settings.Default.DownloadFwlinkFormat, FwlinkId, Language)); }
        }

        /// <summary>
        /// Indicates whether the component requires a reboot
        /// </summary>
        public bool IsRebootRequired { get; protected set; }

        /// <summary>
        /// Filename in cache folder for component
        /// </summary>
        public virtual string FileName
        {
            get
            {
                // The format receives the component as {0}, the version as {1}, the language as
                // {2} and the extension as {3}.
                return string.Format(CultureInfo.InvariantCulture,
                    Properties.Settings.Default.CacheFileFormat,
                    ComponentName, Version, Language, FileExtension);
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Version of component
        /// </summary>
        protected string Version { get; private set; }

        /// <summary>
        /// LCID of language
        /// </summary>
        protected string Language { get; private set; }

        /// <summary>
        /// Direcory containing downloaded package
        /// </summary>
        protected string CacheDirectory { get; private set; }

        /// <summary>
        /// Runtime version the setup is designed to work with
        /// </summary>
        protected string RuntimeVersion
        {
            get
            {
                string ret = null;
                if (configNode != null)
                {
                    // Find the fwlink for the product version to download
                    string fwlinkPath = string.Format(CultureInfo.InvariantCulture, "fwlinks/fwlink[@version='{0}']", Version);
                    XmlNode fwlinkNode = configNode.SelectSingleNode(fwlinkPath);

                    if (fwlinkNode != null)
                    {
                        // An fwlink without this attribute yields an empty string. null comes only
                        // from a missing configuration or a missing fwlink entry.
                        ret = ((XmlElement)fwlinkNode).GetAttribute("runtimeversion");
                    }
                }

                return ret;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Install to specified folder
        /// </summary>
        /// <param name="instanceName">Instance name of SQL Server, if installing the database</param>
        /// <param name="installerFile">Installer file name</param>
        /// <param name="sourceDirectory">Source directory for install files.
        /// Used when runnning MSI if setup files are CAB'd into MSI
        /// with other files (e.g. DAC Framework).</param>
        /// <param name="destinationDirectory">Destination directory for installation</param>
        /// <param name="flavor">Install flavor - e.g. server, client, or sql</param>
        /// <param name="isHidden">True if log window is hidden</param>
        /// <returns>status code</returns>
        public virtual SetupException.StatusCode InstallToDirectory(string instanceName, string installerFile, string sourceDirectory, string destinationDirectory, InstallFlavor flavor, bool isHidden)
        {
            bool success = CopyFiles(destinationDirectory);

            // Files are copied first, and each later step runs only while every earlier one has
            // succeeded. Registry entries need no instance and a flavor other than None. Shortcuts
            // need only the absence of an instance. Commands run only when an instance is given.
            if (success && string.IsNullOrEmpty(instanceName) && (InstallFlavor.None != flavor))
            {
                success = UpdateRegistry(false, destinationDirectory, flavor);
            }

            if (success && string.IsNullOrEmpty(instanceName))
            {
                // Don't write start menu for SQL, for now .. there is no app to launch
                success = UpdateShortcuts(false, destinationDirectory, flavor);
            }

            if (success && !string.IsNullOrEmpty(instanceName))
            {
                success = RunCommands(false, instanceName, destinationDirectory, flavor);
            }

            if (success)
            { //configure config files

                string parentProcess = Utilities.ParentProcessName;

                //Only write config files if this install operation was called from msiexec or SqlBindR
                if (String.Compare(parentProcess, "msiexec", StringComparison.CurrentCultureIgnoreCase) == 0 ||
                    String.Compare(parentProcess, "SqlBindR", StringComparison.CurrentCultureIgnoreCase) == 0)
                {

                    //Only write config files for MSL
                    if (flavor == InstallFlavor.MslServer || flavor == InstallFlavor.MslSql)
                    {
                        // Switch off SKU
                        if (WriteConfiguration("SkuConfig", flavor, destinationDirectory))
                        {
                            Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.ConfigurationCompleted, flavor));
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }
            }

            // Any failed step maps to InstallError. Otherwise the result is Success.
            return !success ? SetupException.StatusCode.InstallError : SetupException.StatusCode.Success;
        }

        /// <summary>
        /// Uninstall from specified folder
        /// </summary>
        /// <param name="instanceName">Instance name of SQL Server</param>
        /// <param name="installerFile">Installer file name</param>
        /// <param name="destinationDirectory">Destination directory for installation</param>
        /// <param name="flavor">Install/uninstall flavor</param>
        /// <param name="isHidden">True if msi is with UI hidden</param>
        /// <returns>True of success, false otherwise</returns>
        public virtual bool UninstallFromDirectory(string instanceName, string installerFile, string destinationDirectory, InstallFlavor flavor, bool isHidden)
        {
            bool success = true;

            // success is always true at this point.
            if (success && string.IsNullOrEmpty(instanceName) && (InstallFlavor.None != flavor))
            {
                success = UpdateRegistry(true, destinationDirectory, flavor);
            }

            if (success && string.IsNullOrEmpty(instanceName))
            {
                success = UpdateShortcuts(true, destinationDirectory, flavor);
            }

            // Unlike install, uninstall runs commands whether or not an instance name is given,
            // and it removes no copied files.
            if (success)
            {
                success = RunCommands(true, instanceName, destinationDirectory, flavor);
            }

            return success;
        }

        /// <summary>
        /// Enables the install folder for private database instances
        /// </summary>
        /// <param name="destinationDirectory">Installation folder</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool BindInstance(string destinationDirectory)
        {
            bool isSuccess = true;

            //binding is needed for only a few folders.
            //install folders for major db engine features are not
            //supported.
            if (Utilities.IsFolderBindable(destinationDirectory))
            {
                //binding file is a zero byte file by default.
                //the file is usually not present for products
                //that do not need binding. but if the file is
                //present for some reason, rsetup won't toggle
                //the bind flag.
                //this is a safe thing to do, but if the design
                //like this were broken, then rsetup should be 
                //revisited.
                string bindingFile = Utilities.GetBindingFile(destinationDirectory);
                FileInfo fileInfo = new FileInfo(bindingFile);

                //writing to a text file instead of pure binary
                //so that the file has some meaningful content
                //while being viewed in a text editor for support.
                if (fileInfo.Length == 0)
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.BindingFolder, destinationDirectory));

                    try
                    {
                        string runtimeVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        using (FileStream outputFileStream = File.Open(bindingFile, FileMode.Truncate))
                        {
                            // GetByteCount returns the length of the array GetBytes produces, so
                            // the whole string is written.
                            outputFileStream.Write(Encoding.UTF8.GetBytes(runtimeVersion), 0, Encoding.UTF8.GetByteCount(runtimeVersion));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorWritingBindingFile, ex.Message));
                        isSuccess = false;
                    }
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.BindingNotSupported, destinationDirectory));
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Disables the install folder for private database instances
        /// </summary>
        /// <param name="destinationDirectory">Installation folder</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool UnbindInstance(string destinationDirectory)
        {
            bool isSuccess = true;

            //see comments in the Bind methed above
            if (Utilities.IsFolderBound(destinationDirectory))
            {
                string bindingFile = Utilities.GetBindingFile(destinationDirectory);
                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.UnbindingFolder, destinationDirectory));

                try
                {
                    // Truncating to zero length, rather than deleting, keeps the file in the state
                    // BindInstance expects when it next tests for zero length.
                    using (FileStream outFs = File.Open(bindingFile, FileMode.Truncate))
                    {
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorDeletingBindingFile, ex.Message));
                    isSuccess = false;
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Tests download URL for valid content type to confirm download site is up
        /// </summary>
        /// <param name="downloadUrl">Download URL to verify</param>
        /// <returns>True if download seems to work; false otherwise</returns>
        public bool IsValidDownload(Uri downloadUrl)
        {
            WebResponse urlResponse = null;
            bool isValid = true;

            //Is a custom URL specified? If not read from setup.exe.config.
            if (downloadUrl == null)
            {
                // A null URL means the configured fwlink URL for this component, version and
                // language.
                downloadUrl = DownloadUrl;
            }

            Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.ValidatingUrl, downloadUrl));
            // A null response from the HEAD request counts as an unreachable download.
            urlResponse = Utilities.GetWebResponse(downloadUrl, "HEAD");
            if (urlResponse != null)
            {
                HttpWebResponse httpResponse = urlResponse as HttpWebResponse;
                FileWebResponse fileResponse = urlResponse as FileWebResponse;
                FtpWebResponse ftpResponse = urlResponse as FtpWebResponse;

                if (httpResponse != null)
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, urlResponse.ResponseUri, urlResponse.ContentType));
                    isValid =
                        httpResponse.StatusCode == HttpStatusCode.OK &&
                        IsValidContentType(urlResponse.ContentType);
                }
                else if (fileResponse != null)
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, urlResponse.ResponseUri, urlResponse.ContentType));
                    // file: URLs are checked only for the file's existence, and the content type
                    // is not checked.
                    isValid = File.Exists(urlResponse.ResponseUri.LocalPath);
                }
                else if (ftpResponse != null)
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, urlResponse.ResponseUri, urlResponse.ContentType));
                    // FTP needs CommandOK plus a valid content type. Any other response type
                    // leaves the result true.
                    isValid =
                        ftpResponse.StatusCode == FtpStatusCode.CommandOK &&
                        IsValidContentType(urlResponse.ContentType);
                }

                urlResponse.Close();
            }
            else
            {
                Log.WriteLog(LogLevel.Warn, Properties.Messages.ErrorValidatingDownload);
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Downloads package to cache directory specified in constructor
        /// </summary>
        /// <param name="downloadUrl">URL of package to download</param>
        /// <param name="cacheFile">Destination filename</param>
        /// <param name="ignoreSigning">true if binaries signature need not be validated </param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSetup should never crash")]
        public bool DownloadToCache(Uri downloadUrl, string cacheFile, bool ignoreSigning)
        {
            bool isSuccess = false;
            // The wait grows linearly with the attempt number: 10 s after the first failure, 20 s
            // after the second and 30 s after the third. No wait follows the fourth, so four
            // failed attempts spend 60 s waiting in all.
            int downloadFailureWaitInterval = 10;//seconds -wait-interval 10-1 = 10s 10-2 = 20s 10-3 =30s
            int downloadRetryCount = 4;

            //Is a custom URL specified? If not read from setup.exe.config.
            if (downloadUrl == null)
            {
                downloadUrl = DownloadUrl;
            }

            string downloadedTempFile = null;

            for (int downloadIteration =1; downloadIteration <= downloadRetryCount; downloadIteration ++)
            {

                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.StartingDownload, downloadUrl));
                
                // Each attempt replaces downloadedTempFile, and the loop breaks on the first
                // success, so the copy step below always works on the file from the successful
                // attempt.
                isSuccess = this.TryDownloadFile(downloadUrl, out downloadedTempFile);

            
                //on failure wait for sometime and try again
                if (isSuccess)
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.DownloadCompleted));
                    break;
                }
                else
                {
                    if (downloadIteration < downloadRetryCount)
                    {
                        Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorRetryInfo, downloadIteration, downloadFailureWaitInterval * downloadIteration));
                        Task.Delay(TimeSpan.FromSeconds(downloadFailureWaitInterval * downloadIteration)).Wait();
                    }
                }
            }

            //Validate the downloaded file and copy to cache
            if (isSuccess)
            { //Copy downloaded temp file to cache location.

                
                // Only the copy into the cache is retried here, with the same count and intervals.
                // The file is not downloaded again, so a signature failure is rechecked against
                // the same temp file each time.
                for (int cacheCopyIteration = 1; cacheCopyIteration <= downloadRetryCount; cacheCopyIteration++)
                {
                    isSuccess = TryCopyToCache(downloadedTempFile, cacheFile, ignoreSigning);

                    //If copy to local cache succeed break to avoid retries
                    if (isSuccess)
                    {
                        break;
                    }

                    //on failure wait and retry with a wait interval
                    if (cacheCopyIteration < downloadRetryCount)
                    {
                        Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorRetryInfo, cacheCopyIteration, downloadFailureWaitInterval * cacheCopyIteration));
                        Task.Delay(TimeSpan.FromSeconds(downloadFailureWaitInterval * cacheCopyIteration)).Wait();
                    }
                }

                // A temp file that never reached the cache is deleted.
                if (!isSuccess)
                {
                    File.Delete(downloadedTempFile);
                }
            }

            return isSuccess;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Performs file download using WebClient packages to cache directory specified in constructor
        /// </summary>
        /// <param name="downloadUrl">URL of package to download</param>
        /// <param name="tempFile">Descrriptor of the file where the content is downloaded</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSetup should never crash")]
        private bool TryDownloadFile(Uri downloadUrl, out string tempFile)
        {
            tempFile = null;
            bool isSuccess = false;
            WebResponse urlResponse = null;
            Stream httpStream = null;

            try
            { //HTTP get 

                urlResponse = Utilities.GetWebResponse(downloadUrl, "GET");
                httpStream = urlResponse.GetResponseStream();

                if (IsValidContentType(urlResponse.ContentType))
                {
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.ValidContent, urlResponse.ResponseUri, urlResponse.ContentLength));

                    // Generate a local file
                    tempFile = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
                    Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.SavingTempFile, tempFile));


                    try
                    {
                        //Save the downloaded content to temp file
                        using (FileStream outFile = File.OpenWrite(tempFile))
                        {
                            httpStream.CopyTo(outFile);
                        }

                        //Check the status of the copy operation
                        isSuccess = File.Exists(tempFile);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.UnableToSaveTempFile, tempFile, ex.Message));
                        File.Delete(tempFile);
                        isSuccess = false;
                    }
                }
                else
                {
                    isSuccess = false;
                    // Downloaded file is not what is expected
                    Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.Messages.UnexpectedContentType, urlResponse.ContentType));
                }

            }//try block
            catch (WebException wex)
            {
                isSuccess = false;

                try
                {
                    // The cast throws for a non-HTTP response. The bare catch below absorbs that,
                    // so no error is logged for such failures.
                    using (HttpWebResponse httpWebResponse = (HttpWebResponse)wex.Response)
                    {
                        //WebException.WebResponse is not guaranteed to work 
                        //downloads, but is a preferred automatic disposal strtegy
                        if (httpWebResponse != null)
                        {
                            Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.DownloadFailedEx, downloadUrl, wex.Status, (int)httpWebResponse.StatusCode, httpWebResponse.StatusDescription, wex.Message));
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.DownloadFailed, downloadUrl, wex.Status, wex.Message));
                        }
                    }
                }
                catch
                {
                    //Just dispose the response without exception logging
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                // HResult goes where the WebException branch passes wex.Status.
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.DownloadFailed, downloadUrl, ex.HResult, ex.Message));
            }
            finally
            {
                // Disposing the response also closes its stream, so the stream reference only
                // needs clearing.
                if (urlResponse != null)
                {
                    urlResponse.Dispose();
                    urlResponse = null;
                }

                if (httpStream != null)
                {
                    httpStream = null;
                }
            }

            //Return status flag
            return isSuccess;
        }

        /// <summary>
        /// Moves the downloaded temp file to the cache after validating its signature
        /// </summary>
        /// <param name="tempFile">Downloaded temp file</param>
        /// <param name="cacheFile">Destination cache file</param>
        /// <param name="ignoreSigning">true if signature need not be validated</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSetup should never crash")]
        private static bool TryCopyToCache(string tempFile, string cacheFile, bool ignoreSigning)
        {

            bool isSuccess = false;

            //1. check if the temp downloaded file is signed properly			
            if (ignoreSigning || Utilities.IsFileSigned(tempFile))
            {//2. Validate the downloaded, file is signed

                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.MovingTempFile, tempFile, cacheFile));

                //3. copy the tempFile to cache but delete the exisitng file
                if (Utilities.FileExists(cacheFile))
                {
                    try
                    {
                        File.Delete(cacheFile);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.UnableToDeleteCacheFile, cacheFile, ex.Message));
                        isSuccess = false;
                    }
                }

                try
                {
                    //4.Move the temp file to cache file
                    File.Move(tempFile, cacheFile);
                    isSuccess = true;
                }
                catch (Exception ex)
                {
                    Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.UnableToSaveCacheFile, cacheFile, ex.Message));
                }
            }
            else
            {//Validation of file signature failed.


                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidSignatureFound, tempFile));
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Copy files matching specified paths from setup.config.xml to destination directory
        /// </summary>
        /// <param name="destDir">Destination directory</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "RSetup should never crash")]
        private bool CopyFiles(string destDir)
        {
            bool isSuccess = true;

            if (configNode != null)
            {
                string runtimeVer = RuntimeVersion;

                // Find the file def for the correct product
                XmlNodeList fileNodes = configNode.SelectNodes("files/file");
                foreach (XmlElement fileNode in fileNodes)
                {
                    // Both paths are relative to the install folder, so files are copied within
                    // it. The destination attribute names a folder, and the file keeps its source
                    // name.
                    string sourcePath = Path.Combine(destDir, fileNode.GetAttribute("source"));
                    string destPath = Path.Combine(destDir, fileNode.GetAttribute("destination"));

                    //Look for a runtimeversion attribute
                    string fileRuntimeVer = fileNode.GetAttribute("runtimeversion");
                    // A file entry with a runtimeversion is copied only when that value equals the
                    // fwlink's runtime version ordinally. Entries without the attribute are always
                    // copied. When RuntimeVersion is null, every entry that carries the attribute
                    // is skipped.
                    if (!String.IsNullOrEmpty(fileRuntimeVer))
                    {
                        //if the Runtime versions don't match skip the file copy.
                        if (String.Compare(fileRuntimeVer, runtimeVer, StringComparison.Ordinal) != 0)
                        {
                            Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.SkipFileCopy, sourcePath, runtimeVer, fileRuntimeVer));
                            continue;
                        }
                    }
                    // If the source directory is a file, copy to destination and do not create source directory
                    if (File.Exists(sourcePath))
                    {
                        if (!Directory.Exists(destPath))
                        {
                            try
                            {
                                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.CreatingDestinationFolder, destPath));
                                Directory.CreateDirectory(destPath);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorCreatingDestinationFolder, ex.Message));
                                isSuccess = false;
                            }
                        }

                        try
                        {
                            destPath = Path.Combine(destPath, Path.GetFileName(sourcePath));
                            Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.CopyingFile, sourcePath, destPath));
                            File.Copy(sourcePath, destPath, true);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorCopyingFile, ex.Message));
                            isSuccess = false;
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.PathNotFound, sourcePath));
                        isSuccess = false;
                    }
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Error, Properties.ErrorMessages.InvalidInstallerConfiguration);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Updates the registry as specified in setup.config.xml
        /// </summary>
        /// <param name="isUninstall">True if uninstall</param>
        /// <param name="destinationDirectory">Installation folder</param>
        /// <param name="flavor">Install flavor - e.g. server, client, or sql</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool UpdateRegistry(bool isUninstall, string destinationDirectory, InstallFlavor flavor)
        {
            char[] pathSplit = new char[] { '\\' };
            bool isSuccess = true;

            if (configNode != null)
            {
                // Find the 'entry' definitions for this product
                XmlNodeList entries = configNode.SelectNodes("registry/entry");

                foreach (XmlElement entryNode in entries)
                {
                    Dictionary<string, string> entry = new Dictionary<string, string> {
                        {"path", entryNode.GetAttribute("path")},
                        {"name", entryNode.GetAttribute("name")},
                        {"value", entryNode.InnerText}
                    };

                    try
                    {
                        //Perform replacements
                        List<string> entryKeys = new List<string>(entry.Keys);
                        bool replaced = false;
                        foreach (string key in entryKeys)
                        {
                            // Placeholders are expanded in the path, the name and the value alike,
                            // and replaced records whether any of them was used.
                            if (entry[key].Contains("%VERSION%"))
                            {
                                entry[key] = entry[key].Replace("%VERSION%", Version);
                                replaced = true;
                            }
                            if (entry[key].Contains("%DESTDIR%"))
                            {
                                entry[key] = entry[key].Replace("%DESTDIR%", destinationDirectory);
                                replaced = true;
                            }
                            if (entry[key].Contains("%FLAVOR_TITLE%"))
                            {
                                string flavorTitle = string.Empty;
                                switch (flavor)
                                {
                                    case InstallFlavor.Sql:
                                    case InstallFlavor.MslSql:
                                        flavorTitle = Properties.Resources.FlavorSqlTitle;
                                        break;
                                    case InstallFlavor.Client:
                                        flavorTitle = Properties.Resources.FlavorClientTitle;
                                        break;
                                    case InstallFlavor.Server:
                                    case InstallFlavor.MslServer:
                                        flavorTitle = Properties.Resources.FlavorServerTitle;
                                        break;
                                    // A flavor with no title, such as None, replaces the
                                    // placeholder with an empty string.
                                    default:
                                        break;
                                }

                                entry[key] = entry[key].Replace("%FLAVOR_TITLE%", flavorTitle);
                                replaced = true;
                            }
                        }

                        if (isUninstall)
                        {
                            // The first segment names the hive and the rest is the subkey path,
                            // e.g. "HKLM\Software\X" gives hive "HKLM" and path "Software\X". A
                            // path with no backslash has one segment and is only logged as
                            // invalid, not treated as a failure.
                            string[] regs = entry["path"].Split(pathSplit);

                            if (regs != null && regs.Length > 1)
                            {
                                string regPath = string.Join("\\", regs, 1, regs.Length - 1);

                                string regName = entry["name"];
                                // Always opens the 64-bit view, so entries are removed from the
                                // same view whatever the bitness of this process.
                                using (RegistryKey regParentKey = RegistryKey.OpenBaseKey(Utilities.GetRegistryHive(regs[0]), RegistryView.Registry64))
                                {
                                    using (RegistryKey regKey = regParentKey?.OpenSubKey(regPath, true))
                                    {
                                        if (regKey != null)
                                        {
                                            // A value is removed only when a placeholder was expanded
                                            // in this entry and the stored value still equals the
                                            // expanded value exactly (ordinal). Entries with no
                                            // placeholder are never removed on uninstall, and values
                                            // changed since install are left alone.
                                            if (replaced && string.Compare(regKey.GetValue(regName) as String, entry["value"], StringComparison.Ordinal) == 0)
                                            {
                                                // Expansion was successful; this is our value; remove it
                                                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.RemovingRegistryEntry, entry["path"], entry["name"]));
                                                try
                                                {
                                                    regKey.DeleteValue(regName, false);

                                                    //Cleanup the tree up the hierarchy
                                                    for (int level = regs.Length - 1; level >= 0; level--)
                                                    {
                                                        // Walks from the deepest key up to the hive root so
                                                        // that a child removed in one pass can leave its
                                                        // parent empty for the next. For "HKLM\A\B\C", regs
                                                        // has 4 items and the loop tries "A\B\C", "A\B", "A"
                                                        // and then "", in that order. A key is removed only
                                                        // when it has no subkeys and no values, so keys
                                                        // shared with other products stay.
                                                        string tempRegKey = string.Join("\\", new ArraySegment<string>(regs, 1, level));
                                                        using (RegistryKey tempRegNode = regParentKey.OpenSubKey(tempRegKey))
                                                        {
                                                            if (tempRegNode != null && tempRegNode.SubKeyCount == 0 && tempRegNode.ValueCount == 0)
                                                            {
                                                                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.RemovingRegistryKey, tempRegKey));
                                                                regParentKey.DeleteSubKey(tempRegKey, false);
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorDeletingRegistryValue, ex.Message));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidRegistryPath, entry["path"]));
                            }
                        }
                        else
                        {
                            // Install writes every entry, whether or not it contained a
                            // placeholder.
                            Utilities.SetRegistryValue(entry["path"], entry["name"], entry["value"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorSettingRegistryValue, ex.Message));
                        isSuccess = false;
                    }
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Error, Properties.ErrorMessages.InvalidInstallerConfiguration);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Executes commands specified in setup.config.xml
        /// </summary>
        /// <param name="isUninstall">True if uninstall</param>
        /// <param name="instanceName">Instance name of SQL Server</param>
        /// <param name="destDir">Destination directory</param>
        /// <param name="flavor">Install flavor - e.g. server, client, or sql</param>
        /// <returns>True if succeeded; false otherwise</returns>
        private bool RunCommands(bool isUninstall, string instanceName, string destDir, InstallFlavor flavor)
        {
            bool isSuccess = true;

            if (configNode != null)
            {
                //Build the XML path by conditionalizing on uninstall,
                //install flavor, instance name
                string uninstallStr = isUninstall ? "uninstall" : "install";
                string instanceNameStr = !String.IsNullOrEmpty(instanceName) ? "yes" : "no";

                // Example: uninstall with the Server flavor and no instance selects
                // when='uninstall' and flavor='server' and instance='no'. The flavor is lowercased
                // here, so the config must use lowercase flavor names.
                string actionPath = string.Format(CultureInfo.InvariantCulture,
                    "actions/action[@when='{0}' and @flavor='{1}' and @instance='{2}']",
                    uninstallStr, Utilities.EnumNameToLower(flavor), instanceNameStr);

                // Find the 'action' definition for this product
                XmlNodeList actionNodes = configNode.SelectNodes(actionPath);
                foreach (XmlNode actionNode in actionNodes)
                {
                    // Child element names match in any case. Unknown children are ignored. Because
                    // command defaults to null, an action without a command element is only warned
                    // about and does not fail.
                    Dictionary<string, string> action = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                        {"command", null},
                        {"arguments", string.Empty},
                        {"workingdir", string.Empty}
                    };

                    foreach (XmlNode opNode in actionNode.ChildNodes)
                    {
                        if (action.ContainsKey(opNode.Name))
                        {
                            action[opNode.Name] = opNode.InnerText;
                            // %DESTDIR% is always replaced. %INSTANCE% is replaced only when an
                            // instance name is given, and otherwise stays in the text as written.
                            action[opNode.Name] = action[opNode.Name].Replace("%DESTDIR%", destDir);
                            if (!String.IsNullOrEmpty(instanceName))
                            {
                                action[opNode.Name] = action[opNode.Name].Replace("%INSTANCE%", instanceName);
                            }
                        }
                    }

                    XmlAttribute checkReturnAttr = actionNode.Attributes["checkReturn"];
                    // A missing checkReturn attribute means the exit code is checked. Only the
                    // value "ignore", in any case, turns the check off.
                    bool ignoreReturn = checkReturnAttr != null && string.Equals(checkReturnAttr.Value, "ignore", StringComparison.OrdinalIgnoreCase);

                    if (!string.IsNullOrEmpty(action["command"]))
                    {
                        // On install the command is run even when it cannot be found locally, and
                        // RunCommand reports the result. On uninstall a missing command is only a
                        // warning, so uninstall does not fail when files are already gone.
                        if (File.Exists(action["command"]) || Utilities.CmdInPath(action["command"]) || !isUninstall)
                        {
                            // A nonzero exit code fails an install unless checkReturn is "ignore".
                            // During uninstall it never fails the step. In both cases the
                            // remaining actions still run, because the loop does not stop.
                            if (Utilities.RunCommand(action["command"], action["arguments"], true, action["workingdir"], ignoreReturn) != 0)
                            {
                                if (!ignoreReturn)
                                {
                                    // if uninstall, don't fail immediately; allow for other possibly more successful commands to execute
                                    if (isUninstall)
                                    {
                                        Log.WriteLog(LogLevel.Info, Properties.Messages.IgnoringCommandExitCodeUninstall);
                                    }
                                    else
                                    {
                                        isSuccess = false;
                                    }
                                }
                                else
                                {
                                    Log.WriteLog(LogLevel.Info, Properties.Messages.IgnoringCommandExitCode);
                                }
                            }
                        }
                        else
                        {
                            Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.CommandFileNameNotFound, action["command"]));
                        }
                    }
                    else
                    {
                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.NoCommandSpecified, actionNode.OuterXml));
                    }
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Error, Properties.ErrorMessages.InvalidInstallerConfiguration);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Updates Windows Start menu shortcuts
        /// </summary>
        /// <param name="isUninstall">True if uninstall</param>
        /// <param name="destDir">Destination directory</param>
        /// <param name="flavor">Install flavor - e.g. server, client or sql</param>
        /// <returns>True if succeeded; false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private bool UpdateShortcuts(bool isUninstall, string destDir, InstallFlavor flavor)
        {
            bool isSuccess = true;

            if (configNode != null)
            {
                string shortcutPath = string.Format(CultureInfo.InvariantCulture, "shortcuts/shortcut[@flavor='{0}']", Utilities.EnumNameToLower(flavor));

                // The object is created through COM from its class id. The cast requires the
                // created object to be a WshShell, and throws otherwise.
                Type typ = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                IWshRuntimeLibrary.WshShell shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(typ);

                // Find the shortcut definitions for this product
                XmlNodeList shortcuts = configNode.SelectNodes(shortcutPath);

                foreach (XmlElement shortcutNode in shortcuts)
                {
                    Dictionary<string, string> shortcut = new Dictionary<string, string> {
                        {"path", shortcutNode.GetAttribute("path")},
                        {"icon", shortcutNode.GetAttribute("icon")},
                        {"target", shortcutNode.GetAttribute("target")},
                        {"arguments", shortcutNode.GetAttribute("arguments")},
                        {"workingdir", shortcutNode.GetAttribute("workingdir")},
                        {"administrator", shortcutNode.GetAttribute("administrator")},
                        {"description", shortcutNode.InnerText}
                    };

                    List<string> shortcutKeys = new List<string>(shortcut.Keys);
                    // Perform environment variable replacements
                    foreach (string key in shortcutKeys)
                    {
                        // Placeholders are expanded in every field, including the description.
                        // GetAttribute returns an empty string for a missing attribute, so Replace
                        // never sees null.
                        shortcut[key] = shortcut[key].Replace("%COMMONSTARTMENU%", Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu));
                        shortcut[key] = shortcut[key].Replace("%MYDOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                        shortcut[key] = shortcut[key].Replace("%LCID%", Language);
                        shortcut[key] = shortcut[key].Replace("%DESTDIR%", destDir);
                    }

                    try
                    {
                        if (isUninstall)
                        {
                            if (!string.IsNullOrEmpty(shortcut["path"]))
                            {
                                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.RemovingShortcut, shortcut["path"]));
                                if (File.Exists(shortcut["path"]))
                                {
                                    try
                                    {
                                        //Read the directory before shortcut is deleted.
                                        string dirToCheck = Path.GetDirectoryName(shortcut["path"]);
                                        File.Delete(shortcut["path"]);

                                        //Check if there is no further shortcut left in the 
                                        //directory. If none is there delete the directory as well
                                        if (Directory.GetFiles(dirToCheck).Length == 0 && Directory.GetDirectories(dirToCheck).Length == 0)
                                        {
                                            Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.RemovingShortcutFolder, dirToCheck));
                                            Directory.Delete(dirToCheck);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorRemovingShortcut, ex.Message));
                                    }
                                }
                            }
                            else
                            {
                                Log.WriteLog(LogLevel.Warn, Properties.ErrorMessages.NoShortcutPath);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(shortcut["path"]))
                            {
                                Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.CreatingShortcut, shortcut["path"]));

                                //Based on file extension, a different shortcut type is created.
                                //"*.lnk" where lnk stands for shortcut.
                                if (shortcut["path"].EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                                {
                                    IWshRuntimeLibrary.IWshShortcut shellShortcut = shell.CreateShortcut(shortcut["path"]) as IWshRuntimeLibrary.IWshShortcut;
                                    string shortcutPathDir = Path.GetDirectoryName(shortcut["path"]);

                                    //Update attributes specified in setup.config.xml
                                    if (!String.IsNullOrEmpty(shortcut["target"])) { shellShortcut.TargetPath = shortcut["target"]; }
                                    if (!String.IsNullOrEmpty(shortcut["arguments"])) { shellShortcut.Arguments = shortcut["arguments"]; }
                                    if (!String.IsNullOrEmpty(shortcut["icon"])) { shellShortcut.IconLocation = shortcut["icon"]; }
                                    if (!String.IsNullOrEmpty(shortcut["workingdir"])) { shellShortcut.WorkingDirectory = shortcut["workingdir"]; }
                                    if (!String.IsNullOrEmpty(shortcut["description"])) { shellShortcut.Description = shortcut["description"]; }
                                    if (!Directory.Exists(shortcutPathDir))
                                    {
                                        Directory.CreateDirectory(shortcutPathDir);
                                    }

                                    shellShortcut.Save();

                                    //Shortcut should have Run as Administrator enabled
                                    //This setting is is not available using IWshRuntimeLibrary
                                    if (!String.IsNullOrEmpty(shortcut["administrator"]) && shortcut["administrator"] == "true")
                                    {
                                        // This must run after Save, because Save is what writes
                                        // the file that is then patched in place. Only the exact
                                        // lowercase string "true" enables it.
                                        using (FileStream fileStream = new FileStream(shortcut["path"], FileMode.Open, FileAccess.ReadWrite))
                                        {
                                            //Set byte 21 (0x15) of the .LNK file to the value 34 (0x22).
                                            //This value corresponds to Run as Administrator 
                                            fileStream.Seek(21, SeekOrigin.Begin);
                                            fileStream.WriteByte(34);
                                        }

                                    }
                                }
                                else if (shortcut["path"].EndsWith(".url", StringComparison.OrdinalIgnoreCase))
                                {
                                    // For .url shortcuts only the target is applied. Icon,
                                    // arguments and the other fields are not used.
                                    IWshRuntimeLibrary.IWshURLShortcut shellShortcut = shell.CreateShortcut(shortcut["path"]) as IWshRuntimeLibrary.IWshURLShortcut;
                                    string shortcutPathDir = Path.GetDirectoryName(shortcut["path"]);

                                    //Update attributes specified in setup.config.xml
                                    if (!String.IsNullOrEmpty(shortcut["target"])) { shellShortcut.TargetPath = shortcut["target"]; }
                                    if (!Directory.Exists(shortcutPathDir))
                                    {
                                        Directory.CreateDirectory(shortcutPathDir);
                                    }
                                    shellShortcut.Save();
                                }
                                else
                                {
                                    Log.WriteLog(LogLevel.Warn, Properties.ErrorMessages.ShortcutTypeNotSupported);
                                }
                            }
                            else
                            {
                                Log.WriteLog(LogLevel.Warn, Properties.ErrorMessages.NoShortcutPath);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Continue; shortcut updates are not critical
                        Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ShortcutError, ex.Message));
                    }
                }
            }
            else
            {
                Log.WriteLog(LogLevel.Error, Properties.ErrorMessages.InvalidInstallerConfiguration);
                isSuccess = false;
            }

            return isSuccess;
        }

        /// <summary>
        /// Writes the configuration files based on status of product binaries.
        /// setup.config.xml file
        /// </summary>
        /// <param name="configName">Name of configuration element in setup.config.xml</param>
        /// <param name="flavor">Install flavor - e.g. server, client or sql</param>
        /// <param name="configRoot">Configuration root directory</param>		
        /// <returns>True if succeeded; false otherwise</returns>
        protected bool WriteConfiguration(string configName, InstallFlavor flavor, string configRoot)
        {
            if (configNode == null)
            {
                // With no arguments, the format returns the message as written.
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidInstallerConfiguration));
                return false;
            }

            string xPath = string.Format(CultureInfo.InvariantCulture, "configFiles/configFile[@name='{0}']", configName);
            XmlElement configFileNode = (XmlElement)configNode.SelectSingleNode(xPath);

            // A component without this configFile entry has nothing to configure, and this counts
            // as success.
            if (configFileNode == null)
            {//nothing found to configure, return

                return true;
            }
            else
            {
                return WriteConfiguration(configFileNode, flavor, configRoot);
            }
        }

        /// <summary>
        /// Writes the configuration files based on status of product binaries.
        /// setup.config.xml file
        /// </summary>
        /// <param name="configFileNode">Name of configuration element in setup.config.xml</param>
        /// <param name="flavor">Install flavor - e.g. server, client or sql</param>
        /// <param name="configRoot">Configuration root directory</param>		
        private static bool WriteConfiguration(XmlElement configFileNode, InstallFlavor flavor, string configRoot)
        {
            if (configFileNode == null)
            {
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidInstallerConfiguration));
                return false;
            }

            //Make sure all attributes are specified correctly in the XML
            Dictionary<string, string> configFields = new Dictionary<string, string> {
                { "name", configFileNode.GetAttribute("name")},
                { "path", configFileNode.GetAttribute("path")},
                { "protect", configFileNode.GetAttribute("protect")},
                { "configFormat", configFileNode.GetAttribute("configFormat")}
            };

            // If any of the config field values are null or empty, log an error and fail
            if (configFields.Keys.Any(key => string.IsNullOrEmpty(configFields[key])))
            {
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidInstallerConfiguration));
                return false;
            }

            // Unlike the shortcut and action lookups, the flavor is used with its enum casing
            // here, so the when attribute must match the enum name exactly, e.g. "MslServer".
            string configPath = string.Format(CultureInfo.InvariantCulture, "configuration[@when='{0}']/add", flavor.ToString());

            StringBuilder configItemsBuilder = new StringBuilder();
            XmlNodeList configElems = configFileNode.SelectNodes(configPath);

            // When no add element matches the flavor, the list is empty rather than null, and an
            // empty (or empty encrypted) file is still written.
            if (configElems == null)
            {
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidInstallerConfiguration));
                return false;
            }

            foreach (XmlElement configElem in configElems)
            {

                Dictionary<string, string> configElemFields = new Dictionary<string, string> {
                    { "key", configElem.GetAttribute("key") },
                    { "value", configElem.GetAttribute("value") }
                };

                // If any of the config element values are null or empty, log an error and fail
                if (configElemFields.Keys.Any(key => string.IsNullOrEmpty(configElemFields[key])))
                {
                    Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.InvalidInstallerConfiguration));
                    return false;
                }

                // configFormat is a composite format with {0} for the key and {1} for the value.
                // With "{0}={1};", key A and value 1 append "A=1;". Items are joined in document
                // order with nothing between them unless the format adds it, and literal braces in
                // the format must be doubled.
                configItemsBuilder.AppendFormat(configFields["configFormat"], configElemFields["key"], configElemFields["value"]);
            }

            string configItems = configItemsBuilder.ToString();
            string configFilePath = Path.Combine(configRoot, configFields["path"]);
            //bool to decide to encrypt/not and write the value
            if (String.Compare(configFields["protect"], "yes", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                byte[] encryptedMemoryBytes = Utilities.ProtectContent(configItems, configFields["name"]);
                // Overwrites an existing file. The folder given by configRoot plus path must
                // already exist.
                File.WriteAllBytes(configFilePath, encryptedMemoryBytes);
            }
            else
            {
                File.WriteAllText(configFilePath, configItems);
            }

            return true;
        }
        #endregion

    }
}
