using System;

namespace RSetup
{
    /// <summary>
    /// Ends a run of RSetup; ExitCode is the process exit code.
    /// </summary>
    [Serializable]
    public class SetupException : Exception
    {
        /// <summary>
        /// Exit statuses. 1638 and 3010 are the installer exit codes they stand for.
        /// </summary>
        public enum StatusCode
        {
            Success = 0,
            ShowUsage = 1,
            MissingOrInvalidArgs = 2,
            CacheError = 3,
            MediaError = 4,
            InstallError = 5,
            UninstallError = 6,
            InstallErrorProductVersion = 1638,
            RebootRequired = 3010,
        }

        public SetupException(StatusCode status)
            : this((int)status)
        {
        }

        /// <summary>
        /// A component's fwlink id is passed here as the exit status of a failed download.
        /// </summary>
        public SetupException(int exitCode)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture, "RSetup exit status {0}", exitCode))
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }
    }
}
