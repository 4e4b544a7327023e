using System.Diagnostics.CodeAnalysis;

namespace RSetup
{
    /// <summary>
    /// CabInstaller for the MRO Packages package.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Mro",
        Justification="MRO is a component name")]
    public class MroPackagesInstaller : CabInstaller
    {
        /// <summary>
        /// Component name passed to the base installer; it keys this package's cab file in the
        /// cache.
        /// </summary>
        private const string componentName = "MROPKGS";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">MRO version</param>
        /// <param name="language">MRO language</param>
        public MroPackagesInstaller(string cacheDirectory,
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
