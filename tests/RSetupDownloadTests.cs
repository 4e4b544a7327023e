/*
 * Tests the network-facing actions against a local PackageServer that serves a file with a chosen
 * content type per component. /checkurl passes only when the content type is accepted. /checkcache
 * compares the cached file's time with the server's LastModified, /checkmedia looks for the
 * package in the media folder, and /download keeps only signed packages. /offline makes /checkurl
 * and /download fail but lets /checkcache accept an older cache file.
 */
using System;
using System.IO;
using Xunit;
using static RSetup.SetupException;

namespace Tests
{
    public class RSetupDownloadTests
    {
        /// <summary>
        /// Failing checks for SRS, MRO and MPI return these component-specific values instead of a
        /// StatusCode, so the asserts compare against them.
        /// </summary>
        private const int SrsFwlink = 852011, MroFwlink = 852004, MpiFwlink = 852003;

        [Fact]
        public void CheckUrlWantsTheInstallersContentTypeAndIsOnline()
        {
            string output, folder = TestFiles.NewFolder();
            File.WriteAllText(folder + "package", "package");
            using (var server = new PackageServer())
            {
                server.Add("SRO", folder + "package", "application/vnd.ms-cab-compressed");
                // SRS is served as text/html, which /checkurl rejects with SrsFwlink.
                server.Add("SRS", folder + "package", "text/html");
                // MRO is accepted when served as application/x-msdownload.
                server.Add("MRO", folder + "package", "application/x-msdownload");
                Assert.Equal(0, TestFiles.RSetup(out output, "/checkurl", "SRO"));
                Assert.Equal(SrsFwlink, TestFiles.RSetup(out output, "/checkurl", "SRS"));
                Assert.Equal(0, TestFiles.RSetup(out output, "/checkurl", "MRO"));
                Assert.Equal(MroFwlink, TestFiles.RSetup(out output, "/checkurl", "MRO", "/offline"));
            }
        }

        [Fact]
        public void CheckCacheWantsACacheFileNotOlderThanTheServers()
        {
            string output, cache = TestFiles.NewFolder();
            using (var server = new PackageServer())
            {
                server.Add("SRO", cache + "SRO_9.3.0.0_1033.cab", "application/vnd.ms-cab-compressed");
                // The cache file does not exist yet, so the check fails with CacheError.
                Assert.Equal((int)StatusCode.CacheError, TestFiles.RSetup(out output, "/checkcache", "SRO", "/cachedir", cache));

                File.WriteAllText(cache + "SRO_9.3.0.0_1033.cab", "cab");
                Assert.Equal(0, TestFiles.RSetup(out output, "/checkcache", "SRO", "/cachedir", cache));

                // The cache file is made one hour older than the server's LastModified, so the
                // check fails online but passes with /offline.
                File.SetLastWriteTimeUtc(cache + "SRO_9.3.0.0_1033.cab", server.LastModified.AddHours(-1));
                Assert.Equal((int)StatusCode.CacheError, TestFiles.RSetup(out output, "/checkcache", "SRO", "/cachedir", cache));
                Assert.Equal(0, TestFiles.RSetup(out output, "/checkcache", "SRO", "/cachedir", cache, "/offline"));
            }
        }

        [Fact]
        public void CheckMediaWantsThePackageInTheMediaFolder()
        {
            string output, media = TestFiles.NewFolder();
            File.WriteAllText(media + "SRO_9.3.0.0_1033.cab", "cab");
            Assert.Equal(0, TestFiles.RSetup(out output, "/checkmedia", "SRO", "/mediadir", media));
            Assert.Equal((int)StatusCode.MediaError, TestFiles.RSetup(out output, "/checkmedia", "SRS", "/mediadir", media));
        }

        [Fact]
        public void DownloadCachesASignedPackage()
        {
            string output, folder = TestFiles.NewFolder(), cache = folder + "cache/";
            TestFiles.MakeProgram(folder + "unsigned.exe", 0);
            // openssl makes a self-signed certificate and key in the folder, and osslsigncode uses
            // them to sign a copy of the program.
            TestFiles.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -subj /CN=RSetupTests -days 2 -keyout key.pem -out cert.pem", folder);
            TestFiles.Run("osslsigncode", "sign -certs cert.pem -key key.pem -in unsigned.exe -out signed.exe", folder);
            using (var server = new PackageServer())
            {
                server.Add("MRO", folder + "signed.exe", "application/octet-stream");
                Assert.Equal(0, TestFiles.RSetup(out output, "/download", "MRO", "/cachedir", cache));
                // The cached copy is byte-for-byte the served file, named after the component,
                // version and language.
                Assert.Equal(File.ReadAllBytes(folder + "signed.exe"), File.ReadAllBytes(cache + "MRO_9.3.0.0_1033.exe"));

                // A second download finds the cached file and reports it instead of fetching
                // again.
                Assert.Equal(0, TestFiles.RSetup(out output, "/download", "MRO", "/cachedir", cache));
                Assert.Contains("Found " + cache + "MRO_9.3.0.0_1033.exe in the cache", output);

                server.Add("MPI", folder + "signed.exe", "application/octet-stream");
                // With /offline the download fails with MpiFwlink and writes nothing to the cache.
                Assert.Equal(MpiFwlink, TestFiles.RSetup(out output, "/download", "MPI", "/cachedir", cache, "/offline"));
                Assert.False(File.Exists(cache + "MPI_9.3.0.0_1033.exe"));
            }
        }

        [Fact]
        public void DownloadRefusesAnUnsignedPackageAfterRetrying()
        {
            string output, folder = TestFiles.NewFolder();
            TestFiles.MakeProgram(folder + "unsigned.exe", 0);
            using (var server = new PackageServer())
            {
                server.Add("MPI", folder + "unsigned.exe", "application/octet-stream");
                Assert.Equal(MpiFwlink, TestFiles.RSetup(out output, "/download", "MPI", "/cachedir", folder));
                // The unsigned file is rejected after several tries, and the output shows the
                // third failure with its 30-second wait.
                Assert.Contains("Attempt 3 failed; retrying in 30 seconds.", output);
                Assert.False(File.Exists(folder + "MPI_9.3.0.0_1033.exe"));
            }
        }
    }
}
