namespace RSetup
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Iinstaller")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Deployr")]
    public class DeployrAPIinstaller : CabInstaller
    {
        /// <summary>
        /// Component name that identifies the web API part; CabInstaller receives it as its fourth
        /// constructor argument.
        /// </summary>
        private const string componentName = "deployr-api";

        /// <summary>
        /// Takes the same cache folder, version and language as the backend installer; only the
        /// component name differs.
        /// </summary>
        public DeployrAPIinstaller(string cacheDirectory, string version, string language) : 
            base(cacheDirectory, version, language, componentName, null)
        {
        }
    }
}
