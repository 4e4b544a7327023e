using System.Configuration;

namespace RSetup.Properties
{
    /// <summary>
    /// Application settings; RSetup.exe.config overrides the defaults given here.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// {0} is the fwlink id, {1} the language.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://go.microsoft.com/fwlink/?LinkId={0}&clcid={1}")]
        public string DownloadFwlinkFormat
        {
            get { return (string)this["DownloadFwlinkFormat"]; }
        }

        /// <summary>
        /// {0} is the component, {1} the version, {2} the language, {3} the file extension.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("{0}_{1}_{2}.{3}")]
        public string CacheFileFormat
        {
            get { return (string)this["CacheFileFormat"]; }
        }

        /// <summary>
        /// ';'-separated names of the files that are backed up before migration replaces them.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Rprofile.site;Renviron.site")]
        public string BackupFileList
        {
            get { return (string)this["BackupFileList"]; }
        }
    }
}
