/*
 * Configures the base CabInstaller with the fixed component name SPO. The cache directory,
 * version, language and baseline runtime version all come unchanged from the caller.
 */
namespace RSetup.Installers
{
    /// <summary>
    /// CabInstaller for the SPO package.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Spo", Justification = "SPO is a component name")]
    public class SpoInstaller : CabInstaller
    {
        private const string componentName = "SPO";

        public SpoInstaller(string cacheDirectory, string version, string language, string baselineRuntimeVersion)
            : base(cacheDirectory, version, language, componentName, baselineRuntimeVersion)
        {
        }
    }
}
