/*
 * Sets up the base cab installer for the SRO component by passing that fixed component name to its
 * constructor, and reports that migration should always happen.
 */
using System.Resources;

namespace RSetup
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Sro", Justification = "SRO is a component name")]
    public class SroInstaller : CabInstaller
    {
        private const string componentName = "SRO";

        public SroInstaller(string cacheDirectory, string version, string language, string baselineRuntimeVersion)
            : base(cacheDirectory, version, language, componentName, baselineRuntimeVersion)
        {
        }

        /// <summary>
        /// Returns true on every call, regardless of version or cache state.
        /// </summary>
        public override bool ShouldMigrate
        {
            get
            {
                return true;
            }
        }
    }
}
