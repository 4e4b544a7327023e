/*
 * Sets up a CabInstaller for the component named MLM. It passes the caller's cache directory,
 * version and language through, and gives null as the baseline runtime version.
 */
namespace RSetup.Installers
{
    /// <summary>
    /// CabInstaller for the MLM package.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Mlm", Justification = "MLM is a component name")]
    public class MlmInstaller : CabInstaller
    {
        private const string componentName = "MLM";

        public MlmInstaller(string cacheDirectory, string version, string language)
            : base(cacheDirectory, version, language, componentName, null)
        {
        }
    }
}
