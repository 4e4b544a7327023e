namespace RSetup
{
    /// <summary>
    /// The MS AS OLE DB provider installer.
    /// </summary>
    public class AsOleDbInstaller : MsiInstaller
    {
        /// <summary>
        /// The component name is handed to the base installer, which uses it together with version
        /// and language to pick out this package's file in the cache directory.
        /// </summary>
        private const string componentName = "ASOLEDB";

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="cacheDirectory">Directory containing files of interest.</param>
        /// <param name="version">ASOLEDB version</param>
        /// <param name="language">ASOLEDB language</param>
        public AsOleDbInstaller(string cacheDirectory, string version, string language)
            : base(cacheDirectory,
                   version,
                   language,
                   componentName)
        {
        }
    }
}
