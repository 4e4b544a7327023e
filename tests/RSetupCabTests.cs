using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class RSetupCabTests
    {
        private const string RegistryKey = @"SOFTWARE\Microsoft\RSetup\SRO\9.3.0.0";
        /// <summary>
        /// Shortcut folder that install fills and uninstall removes as a whole.
        /// </summary>
        private static readonly string Shortcuts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SRO Server");

        /// <summary>
        /// A cache folder holding the component's cab, made of etc/Rprofile.site, bin/x64/Rgui.exe,
        /// the empty binding file and the extra files given.
        /// </summary>
        private static string MakeCache(string folder, string component, params string[] extraFiles)
        {
            // Files are staged under folder/package/ so the cab holds paths relative to it, such
            // as etc/Rprofile.site.
            string package = folder + "package/";
            foreach (string file in new[] { "etc/Rprofile.site", "bin/x64/Rgui.exe" }.Concat(extraFiles))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(package + file));
                File.WriteAllText(package + file, "new " + file);
            }

            // The package always carries an empty rsetup.bind; after an install with /bind, the
            // destination copy holds the RSetup assembly version instead.
            File.WriteAllText(package + "rsetup.bind", string.Empty);
            Directory.CreateDirectory(folder + "cache");
            TestFiles.MakeCab(folder + "cache/" + component + "_9.3.0.0_1033.cab", package);
            return folder + "cache/";
        }

        private static string RegistryValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKey))
            {
                // Yields null both when the key is absent and when the value is missing or not a
                // string.
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        [Fact]
        public void InstallUnpacksBesideTheBaselineAndWritesRegistryAndShortcuts()
        {
            // With /destdir folder/R and /baselineRuntimeVersion 3.4, the files land in the
            // sibling folder/R.3.5/, which dest names.
            string output, folder = TestFiles.NewFolder(), cache = MakeCache(folder, "SRO"), dest = folder + "R.3.5/";
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", folder + "R", "/baselineRuntimeVersion", "3.4"));

            // The package's etc/Rprofile.site is also copied to library/base/R/, and no
            // library/base/R34 folder is created.
            Assert.Equal("new etc/Rprofile.site", File.ReadAllText(dest + "library/base/R/Rprofile.site"));
            Assert.False(Directory.Exists(dest + "library/base/R34"));
            Assert.Equal(dest, RegistryValue("Path"));
            Assert.Equal("SQL Server", RegistryValue("Flavor"));
            string shortcut = File.ReadAllText(Path.Combine(Shortcuts, "R Console.lnk"));
            // The .lnk is a text file that starts with a [Shortcut] section and an empty-quoted
            // LinkFlags line.
            Assert.StartsWith("[Shortcut]\nLinkFlags=\"\n", shortcut);
            Assert.Contains("TargetPath=" + dest + "bin/x64/Rgui.exe\n", shortcut);
            // The description carries the language 1033 from the command line.
            Assert.Contains("Description=R console (1033)", shortcut);
            Assert.Contains("URL=" + dest + "doc/index.html", File.ReadAllText(Path.Combine(Shortcuts, "Documentation.url")));

            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", folder + "R", "/baselineRuntimeVersion", "3.4"));

            // A package file where a configured copy needs a folder fails the install.
            cache = MakeCache(folder + "conflict/", "SRO", "library/base/R");
            // This cache has a file at library/base/R, where the configured copy of Rprofile.site
            // needs a folder, so the install returns InstallError.
            Assert.Equal((int)RSetup.SetupException.StatusCode.InstallError, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", folder + "conflict/R"));
        }

        [Fact]
        public void UninstallRemovesRegistryShortcutsAndVersionedFolders()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeCache(folder, "SRO");
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", folder + "R", "/baselineRuntimeVersion", "3.4"));
            // R.3.4 matches the baseline name, while R.3.4.1 and RTools are near-miss names that
            // must survive the uninstall.
            Directory.CreateDirectory(folder + "R.3.4");
            Directory.CreateDirectory(folder + "R.3.4.1");
            Directory.CreateDirectory(folder + "RTools");

            // This uninstall also passes /unbind.
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", folder + "R", "/baselineRuntimeVersion", "3.4", "/unbind"));
            Assert.False(Directory.Exists(folder + "R.3.5"));
            Assert.False(Directory.Exists(folder + "R.3.4"));
            Assert.True(Directory.Exists(folder + "R.3.4.1"));
            Assert.True(Directory.Exists(folder + "RTools"));
            // The whole registry key is deleted, not just its values.
            Assert.Null(Registry.LocalMachine.OpenSubKey(RegistryKey));
            Assert.False(Directory.Exists(Shortcuts));
        }

        [Fact]
        public void UninstallLeavesRegistryValuesChangedSinceInstall()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeCache(folder, "SRO");
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", folder + "R"));
            // Path is overwritten after install, so it no longer matches what RSetup wrote.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RegistryKey, "Path", "elsewhere");

            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", folder + "R"));
            // The edited Path stays, while the untouched Flavor value is removed.
            Assert.Equal("elsewhere", RegistryValue("Path"));
            Assert.Null(RegistryValue("Flavor"));
            // The uninstall leaves the key behind, so the test deletes it itself to keep later
            // tests clear.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryKey);
        }

        [Fact]
        public void InstallMigratesAnEarlierInstallWithBackups()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeCache(folder, "SRO"), dest = folder + "R/";
            // An earlier install is simulated: one file the package replaces, and one file it does
            // not contain.
            Directory.CreateDirectory(dest + "etc");
            File.WriteAllText(dest + "etc/Rprofile.site", "local settings");
            File.WriteAllText(dest + "etc/local.txt", "local file");

            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest));
            Assert.Equal("new etc/Rprofile.site", File.ReadAllText(dest + "etc/Rprofile.site"));
            // The earlier Rprofile.site is kept beside the new one under a single name that starts
            // with Rprofile.site_.
            Assert.Equal("local settings", File.ReadAllText(Directory.GetFiles(dest + "etc", "Rprofile.site_*").Single()));
            Assert.Equal("local file", File.ReadAllText(dest + "etc/local.txt"));
            // After a successful migration the parent holds only R, cache and package, so no
            // moved-aside copy remains; ordinal sorting fixes the order the expected array uses.
            Assert.Equal(new[] { "R", "cache", "package" }, Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(d => d, StringComparer.Ordinal));

            // A migration that fails on a locked file keeps the earlier install it moved aside.
            using (new FileStream(dest + "etc/local.txt", FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // The file held with FileShare.None makes the migration fail with InstallError.
                Assert.Equal((int)RSetup.SetupException.StatusCode.InstallError, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest));
            }

            // Exactly one sibling R_* folder holds the install that was moved aside; its etc files
            // come from the previous successful run, hence the new Rprofile.site.
            string backup = Directory.GetDirectories(folder, "R_*").Single() + "/etc/";
            Assert.Equal("local file", File.ReadAllText(backup + "local.txt"));
            Assert.Equal("new etc/Rprofile.site", File.ReadAllText(backup + "Rprofile.site"));
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest));
        }

        [Fact]
        public void BindMarksTheFolderAndLaterInstallsSkipIt()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeCache(folder, "SRO"), dest = folder + "R/";
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest, "/bind"));
            // /bind writes the RSetup assembly version into the destination's rsetup.bind.
            Assert.Equal(typeof(RSetup.Program).Assembly.GetName().Version.ToString(), File.ReadAllText(dest + "rsetup.bind"));

            // A file is deleted so a real reinstall would bring it back; it stays missing because
            // the bound folder is skipped.
            File.Delete(dest + "etc/Rprofile.site");
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest));
            Assert.Contains("is bound; skipping the install", output);
            Assert.False(File.Exists(dest + "etc/Rprofile.site"));

            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest));
        }

        [Fact]
        public void SrsWritesTheIndicatorFileForServerAndDropsO16nForClient()
        {
            // The SRS cache adds o16n/web.config to the standard package files.
            string output, folder = TestFiles.NewFolder(), cache = MakeCache(folder, "SRS", "o16n/web.config"), dest = folder + "R/";
            // The SRS cab is rebuilt without rsetup.bind, so any bind file found after install was
            // written by RSetup.
            File.Delete(folder + "package/rsetup.bind");
            TestFiles.MakeCab(cache + "SRS_9.3.0.0_1033.cab", folder + "package/");

            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRS", "/cachedir", cache, "/destdir", dest, "/server"));
            Assert.True(File.Exists(dest + "rsetup.bind"));
            // A /server install keeps o16n and writes rsetup.bind.
            Assert.True(Directory.Exists(dest + "o16n"));
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRS", "/cachedir", cache, "/destdir", dest, "/server"));

            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRS", "/cachedir", cache, "/destdir", dest, "/client"));
            // A /client install writes no bind file and leaves out the o16n folder.
            Assert.False(File.Exists(dest + "rsetup.bind"));
            Assert.False(Directory.Exists(dest + "o16n"));
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRS", "/cachedir", cache, "/destdir", dest, "/client"));
        }
    }
}
