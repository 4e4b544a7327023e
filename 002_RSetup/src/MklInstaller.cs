using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// CabInstaller for the MKL package.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Mkl",
        Justification = "Mkl is a component name")]
    public class MklInstaller : CabInstaller
    {
        private const string componentName = "MKL";

        /// <summary>
        /// The file name override.
        /// </summary>
        /// <remarks>
        /// Needed because 9.3.1 .msi package doesn't seem to be maintaining exact 
        /// file names any more.
        /// </remarks>
        public override string FileName
        {
            get
            {
                // The name is built from the CacheFileFormat setting as component, version,
                // language and extension, so it does not depend on the names held in the package.
                // Changing that setting renames the expected cache file.
                return string.Format(CultureInfo.InvariantCulture,
                    Properties.Settings.Default.CacheFileFormat,
                    componentName,
                    this.Version,
                    this.Language,
                    this.FileExtension);
            }
        }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">MKL version</param>
        /// <param name="language">MKL language</param>
        public MklInstaller(string cacheDirectory,
            string version,
            string language)
            : base(cacheDirectory,
                   version,
                   language,
                   componentName,
                   null /*baselineRuntimeVersion*/)
        {
        }
    }
}
