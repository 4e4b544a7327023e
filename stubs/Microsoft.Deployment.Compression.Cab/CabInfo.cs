// Stand-in for the cabinet extraction library, whose real assembly calls Windows' cabinet.dll. Only
// the members Utilities calls; the work is handed to Debian's cabextract.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Microsoft.Deployment.Compression
{
    [Serializable]
    public class ArchiveException : IOException
    {
        public ArchiveException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.Deployment.Compression.Cab
{
    public class CabFileInfo
    {
        internal CabFileInfo(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Path of the file inside the cabinet.
        /// </summary>
        public string Name { get; private set; }
    }

    public class CabInfo
    {
        private readonly string path;

        public CabInfo(string path)
        {
            this.path = path;
        }

        public void Unpack(string destDirectory)
        {
            Run("-q", "-d", destDirectory, path);
        }

        /// <summary>
        /// The files whose path matches the wildcard pattern.
        /// </summary>
        public IList<CabFileInfo> GetFiles(string searchPattern)
        {
            // Listing lines read "size | date time | name".
            return Run("-l", "-F", searchPattern, path)
                .Split('\n')
                .Select(line => line.Split(new[] { '|' }, 3))
                .Where(parts => parts.Length == 3 && parts[0].Trim().All(char.IsDigit) && parts[0].Trim().Length > 0)
                .Select(parts => new CabFileInfo(parts[2].Trim()))
                .ToList();
        }

        /// <summary>
        /// Unpacks the named files; destFileNames other than null are not supported.
        /// </summary>
        public void UnpackFiles(IList<string> fileNames, string destDirectory, IList<string> destFileNames)
        {
            if (destFileNames != null)
            {
                throw new NotSupportedException("destFileNames");
            }

            foreach (string fileName in fileNames)
            {
                Run("-q", "-d", destDirectory, "-F", fileName, path);
            }
        }

        private static string Run(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("cabextract", string.Join(" ", arguments.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new ArchiveException(error.Trim());
                }

                return output;
            }
        }
    }
}
