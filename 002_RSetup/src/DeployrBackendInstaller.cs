/*
 * Ties the shared CabInstaller logic to the deployr-backend component and adds no members of its
 * own.
 */
namespace RSetup
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Deployr")]
    public class DeployrBackEndInstaller : CabInstaller
    {
        private const string componentName = "deployr-backend";

        /// <summary>
        /// Cache directory, version and language pass through unchanged, with null as the fifth
        /// base argument.
        /// </summary>
        public DeployrBackEndInstaller(string cacheDirectory, string version, string language)
            : base(cacheDirectory, version, language, componentName, null)
        {
        }
    }
}
