/*
 * Tests components whose packages are exe, msi or cab with configured commands. Programs built by
 * TestFiles.MakeProgram write their arguments to path + ".args" and exit with a set code, so the
 * tests can read what RSetup passed and control success or failure. An MSI install is checked
 * through the msiexec command line in the output. SRO cabs carry bin/register.exe to test
 * /instance commands and exit-code handling. A copy of /bin/sh named SqlBindR starts RSetup to
 * check the SkuConfig.cfg written for Msl install flavors.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static RSetup.SetupException;

namespace Tests
{
    public class RSetupExeMsiTests
    {
        /// <summary>
        /// The register program's relative path, used both inside the package and in the
        /// destination.
        /// </summary>
        private const string RegisterCommand = "bin/register.exe";

        [Fact]
        public void ExeInstallRunsTheInstallerWithItsArguments()
        {
            string output, cache = TestFiles.NewFolder(), dest = TestFiles.NewFolder();
            TestFiles.MakeProgram(cache + "MRO_9.3.0.0_1033.exe", 0);
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "MRO", "/cachedir", cache, "/destdir", dest, "/quiet"));
            // For MRO with /quiet, the installer gets /DIR=<dest> /VERYSILENT.
            Assert.Equal("/DIR=" + dest + " /VERYSILENT", File.ReadAllText(cache + "MRO_9.3.0.0_1033.exe.args"));
        }

        [Fact]
        public void ExeExitCodesMapToStatusesAndMroRefusesUninstall()
        {
            string output, cache = TestFiles.NewFolder(), dest = TestFiles.NewFolder();
            TestFiles.MakeProgram(cache + "MPI_9.3.0.0_1033.exe", 1);
            // Exit code 1 from the MPI installer maps to InstallError; its arguments are -force
            // -unattend.
            Assert.Equal((int)StatusCode.InstallError, TestFiles.RSetup(out output, "/install", "MPI", "/cachedir", cache, "/destdir", dest));
            Assert.Equal("-force -unattend", File.ReadAllText(cache + "MPI_9.3.0.0_1033.exe.args"));

            TestFiles.MakeProgram(cache + "RTVS_9.3.0.0_1033.exe", 0);
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "RTVS", "/cachedir", cache, "/destdir", dest));
            // An RTVS uninstall runs the same exe with /uninstall.
            Assert.Equal("/uninstall", File.ReadAllText(cache + "RTVS_9.3.0.0_1033.exe.args"));

            TestFiles.MakeProgram(cache + "MRO_9.3.0.0_1033.exe", 0);
            Assert.Equal((int)StatusCode.UninstallError, TestFiles.RSetup(out output, "/uninstall", "MRO", "/cachedir", cache, "/destdir", dest));
            // No .args file proves the MRO uninstall is refused without running the exe.
            Assert.False(File.Exists(cache + "MRO_9.3.0.0_1033.exe.args"));
        }

        [Fact]
        public void MsiInstallRunsMsiexecOnThePackage()
        {
            string output, cache = TestFiles.NewFolder(), dest = TestFiles.NewFolder();
            File.WriteAllText(cache + "ASOLEDB_9.3.0.0_1033.msi", "msi");
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "ASOLEDB", "/cachedir", cache, "/destdir", dest));
            // The output records the msiexec command: /i, the quoted package path, then /norestart
            // /passive.
            Assert.Contains("msiexec.exe: /i \"" + cache + "ASOLEDB_9.3.0.0_1033.msi\" /norestart /passive", output);
        }

        private static string MakeSroCache(string folder, int registerExitCode)
        {
            TestFiles.MakeProgram(folder + "package/" + RegisterCommand, registerExitCode);
            // Removes any .args left by MakeProgram, so one found in the destination comes from a
            // run by RSetup.
            File.Delete(folder + "package/" + RegisterCommand + ".args");
            Directory.CreateDirectory(folder + "package/etc");
            File.WriteAllText(folder + "package/etc/Rprofile.site", "site");
            Directory.CreateDirectory(folder + "cache");
            // The cab holds bin/register.exe and etc/Rprofile.site, relative to package/.
            TestFiles.MakeCab(folder + "cache/SRO_9.3.0.0_1033.cab", folder + "package/");
            return folder + "cache/";
        }

        [Fact]
        public void InstanceInstallRunsTheConfiguredCommands()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeSroCache(folder, 0), dest = folder + "R/";
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest, "/instance", "MSSQL"));
            // With /instance MSSQL, register.exe runs in the destination with /install
            // /instance:MSSQL.
            Assert.Equal("/install /instance:MSSQL", File.ReadAllText(dest + RegisterCommand + ".args"));
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest, "/instance", "MSSQL"));
            // The uninstall removes the destination folder entirely.
            Assert.False(Directory.Exists(dest));
        }

        [Fact]
        public void CommandExitCodesFailOnlyInstallsThatCheckThem()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeSroCache(folder, 1), dest = folder + "R/";
            // With /instance, register.exe exiting 1 fails the install with InstallError, but the
            // uninstall logs the failure and still returns 0.
            Assert.Equal((int)StatusCode.InstallError, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest, "/instance", "MSSQL"));
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest, "/instance", "MSSQL"));
            Assert.Contains("The command failed; continuing the uninstall.", output);

            // Without /instance, the same failing command does not fail the install, and the
            // uninstall reports the exit code as ignored.
            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest));
            Assert.Equal(0, TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest));
            Assert.Contains("The command failed; its exit code is ignored.", output);
        }

        [Fact]
        public void MslFlavorsWriteSkuConfigWhenStartedBySqlBindR()
        {
            string output, folder = TestFiles.NewFolder(), cache = MakeSroCache(folder, 0), dest = folder + "R/";
            // SRS is given the same cab contents as SRO.
            File.Copy(cache + "SRO_9.3.0.0_1033.cab", cache + "SRS_9.3.0.0_1033.cab");
            // /bin/sh is copied as SqlBindR so RSetup, run by mono, becomes a child of a process
            // with that name.
            File.Copy("/bin/sh", folder + "SqlBindR");
            // The command ends inside the open quote of /destdir; each call appends a subfolder
            // name and the closing quote.
            string rsetup = "mono \"" + new System.Uri(typeof(RSetup.Program).Assembly.CodeBase).LocalPath + "\" /install /version 9.3.0 /language 1033 /cachedir \"" + cache + "\" /destdir \"" + dest;
            TestFiles.Run("chmod", "+x \"" + folder + "SqlBindR\"");

            // exit $? passes RSetup's exit code out of the shell, so the exit-code check in Run
            // also covers RSetup.
            TestFiles.Run(folder + "SqlBindR", "-c '" + rsetup + "plain\" /component SRS /installFlavor MslServer; exit $?'");
            // MslServer writes plain text with a trailing newline.
            Assert.Equal("Sku=MslServer\n", File.ReadAllText(dest + "plain/SkuConfig.cfg"));

            TestFiles.Run(folder + "SqlBindR", "-c '" + rsetup + "protected\" /component SRO /installFlavor MslSql; exit $?'");
            // MslSql writes the file protected by DPAPI in LocalMachine scope with "SkuConfig" as
            // entropy; unprotected, it reads Sku=MslSql;.
            byte[] content = ProtectedData.Unprotect(File.ReadAllBytes(dest + "protected/SkuConfig.cfg"), Encoding.UTF8.GetBytes("SkuConfig"), DataProtectionScope.LocalMachine);
            Assert.Equal("Sku=MslSql;", Encoding.UTF8.GetString(content));

            Assert.Equal(0, TestFiles.RSetup(out output, "/install", "SRO", "/cachedir", cache, "/destdir", dest + "direct", "/installFlavor", "MslSql"));
            // Run directly from the test process, the same flavor writes no SkuConfig.cfg.
            Assert.False(File.Exists(dest + "direct/SkuConfig.cfg"));

            // Cleanup only; these exit codes are not checked.
            TestFiles.RSetup(out output, "/uninstall", "SRS", "/cachedir", cache, "/destdir", dest + "plain", "/installFlavor", "MslServer");
            TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest + "protected", "/installFlavor", "MslSql");
            TestFiles.RSetup(out output, "/uninstall", "SRO", "/cachedir", cache, "/destdir", dest + "direct", "/installFlavor", "MslSql");
        }
    }
}
