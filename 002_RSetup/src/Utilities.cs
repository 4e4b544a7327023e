using Microsoft.Deployment.Compression.Cab;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace RSetup
{
    /// <summary>
    /// File, process, registry and web helpers shared by SetupHelper and the installers. They log
    /// and answer false or null instead of throwing.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Zero-byte file in an install folder that marks it bindable; once it holds a runtime
        /// version the folder is bound.
        /// </summary>
        private const string BindingFileName = "rsetup.bind";

        /// <summary>
        /// Name of the process that started RSetup, such as msiexec or SqlBindR; null when unknown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string ParentProcessName
        {
            get
            {
                try
                {
                    int parentId;
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        // /proc/self/stat: "pid (name) state ppid ..."; the name may hold spaces.
                        string stat = File.ReadAllText("/proc/self/stat");
                        parentId = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1], CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        string query = string.Format(CultureInfo.InvariantCulture, "win32_process.handle='{0}'", Process.GetCurrentProcess().Id);
                        using (var process = new ManagementObject(query))
                        {
                            parentId = Convert.ToInt32(process["ParentProcessId"], CultureInfo.InvariantCulture);
                        }
                    }

                    return Process.GetProcessById(parentId).ProcessName;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Adds a trailing separator, so that file names can be appended.
        /// </summary>
        public static string EnsureDirectoryName(string directory)
        {
            return directory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? directory : directory + Path.DirectorySeparatorChar;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public static string EnumNameToLower(Enum value)
        {
            return value.ToString().ToLowerInvariant();
        }

        public static string RetrieveDefaultCacheDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Takes an LCID ("1033") or a culture name ("en-US"); 0 when neither is known.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static int GetLcidFromLanguage(string language)
        {
            try
            {
                int lcid;
                return int.TryParse(language, NumberStyles.None, CultureInfo.InvariantCulture, out lcid)
                    ? CultureInfo.GetCultureInfo(lcid).LCID
                    : CultureInfo.GetCultureInfo(language).LCID;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool DeleteFolder(string folder, bool recursive)
        {
            try
            {
                Directory.Delete(folder, recursive);
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.ErrorDeletingDirectory, folder, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Copies a file.
        /// </summary>
        /// <returns>true when a reboot is needed to finish the copy; a plain copy needs none</returns>
        public static bool RobustFileCopy(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool ExtractCabToDirectory(string cabFile, string directory, IList<string> searchPatterns)
        {
            try
            {
                var cab = new CabInfo(cabFile);
                if (searchPatterns == null)
                {
                    cab.Unpack(directory);
                }
                else
                {
                    cab.UnpackFiles(searchPatterns.SelectMany(pattern => cab.GetFiles(pattern)).Select(file => file.Name).ToList(), directory, null);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.ErrorMessages.UnableToCreate, directory, e.Message));
                return false;
            }
        }

        public static string GetBindingFile(string directory)
        {
            return Path.Combine(directory, BindingFileName);
        }

        public static bool IsFolderBindable(string directory)
        {
            return File.Exists(GetBindingFile(directory));
        }

        public static bool IsFolderBound(string directory)
        {
            return IsFolderBindable(directory) && new FileInfo(GetBindingFile(directory)).Length > 0;
        }

        /// <summary>
        /// Makes the folder bindable by creating its empty binding file, unless it has one.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool EnsureModernIndicatorFile(string directory)
        {
            try
            {
                if (!IsFolderBindable(directory))
                {
                    File.WriteAllBytes(GetBindingFile(directory), new byte[0]);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file carries an Authenticode signature.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool IsFileSigned(string file)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(file) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypts the text for this machine; the name is the entropy.
        /// </summary>
        public static byte[] ProtectContent(string content, string name)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(content), Encoding.UTF8.GetBytes(name), DataProtectionScope.LocalMachine);
        }

        /// <summary>
        /// The response to the request, also for an HTTP error status; null when none came.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static WebResponse GetWebResponse(Uri url, string method)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = method;
                return request.GetResponse();
            }
            catch (WebException e)
            {
                Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, url, e.Message));
                return e.Response;
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Warn, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, url, e.Message));
                return null;
            }
        }

        public static string GetWebHeaderValue(Uri url, string header)
        {
            using (WebResponse response = GetWebResponse(url, "HEAD"))
            {
                return response == null ? null : response.Headers[header];
            }
        }

        public static RegistryHive GetRegistryHive(string hive)
        {
            switch (hive.ToUpperInvariant())
            {
                case "HKCR":
                case "HKEY_CLASSES_ROOT":
                    return RegistryHive.ClassesRoot;
                case "HKCU":
                case "HKEY_CURRENT_USER":
                    return RegistryHive.CurrentUser;
                case "HKU":
                case "HKEY_USERS":
                    return RegistryHive.Users;
                default:
                    return RegistryHive.LocalMachine;
            }
        }

        /// <summary>
        /// Reads a string value, such as GetRegistryValue(@"HKCU\SOFTWARE\X", "Name"); null when
        /// it is missing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string GetRegistryValue(string keyPath, string name)
        {
            try
            {
                string[] parts = keyPath.Split(new[] { '\\' }, 2);
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(GetRegistryHive(parts[0]), RegistryView.Registry64))
                using (RegistryKey key = baseKey.OpenSubKey(parts[1]))
                {
                    return key == null ? null : key.GetValue(name) as string;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes a string value, creating the key; the first part of the path names the hive.
        /// </summary>
        public static void SetRegistryValue(string keyPath, string name, string value)
        {
            string[] parts = keyPath.Split(new[] { '\\' }, 2);
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(GetRegistryHive(parts[0]), RegistryView.Registry64))
            using (RegistryKey key = baseKey.CreateSubKey(parts[1]))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// True when the command names a file in a folder of the PATH.
        /// </summary>
        public static bool CmdInPath(string command)
        {
            return (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                .Split(Path.PathSeparator)
                .Any(folder => folder.Length > 0 && folder.IndexOfAny(Path.GetInvalidPathChars()) < 0 && File.Exists(Path.Combine(folder, command)));
        }

        public static int RunCommand(string command, string arguments, bool isHidden)
        {
            return RunCommand(command, arguments, isHidden, null, false);
        }

        /// <summary>
        /// Runs the command and waits for it.
        /// </summary>
        /// <returns>its exit code, or -1 when it could not be started</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static int RunCommand(string command, string arguments, bool isHidden, string workingDirectory, bool ignoreReturn)
        {
            var startInfo = new ProcessStartInfo(command, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = isHidden,
                WorkingDirectory = workingDirectory ?? string.Empty
            };

            Log.WriteLog(LogLevel.Info, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, command, arguments));
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    Log.WriteLog(process.ExitCode == 0 || ignoreReturn ? LogLevel.Info : LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, command, process.ExitCode));
                    return process.ExitCode;
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(LogLevel.Error, string.Format(CultureInfo.InvariantCulture, Properties.Messages.PairedMessage, command, e.Message));
                return -1;
            }
        }
    }
}
