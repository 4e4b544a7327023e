/*
 * Hands CabInstaller the component name SPS along with the caller's cache directory, version,
 * language and baseline runtime version. It adds no behaviour of its own beyond fixing that name.
 */
namespace RSetup.Installers
{
    /// <summary>
    /// CabInstaller for the SPS package.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Sps", Justification = "SPS is a component name")]
    public class SpsInstaller : CabInstaller
    {
        private const string componentName = "SPS";

        public SpsInstaller(string cacheDirectory, string version, string language, string baselineRuntimeVersion)
            : base(cacheDirectory, version, language, componentName, baselineRuntimeVersion)
        {
        }
    }
}
