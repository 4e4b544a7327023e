using System.IO;
using Xunit;
using static RSetup.SetupException;

namespace Tests
{
    public class RSetupArgumentTests
    {
        [Fact]
        public void RefusesBadArgumentsAndLogsToTheLogFile()
        {
            // Console.Out is swapped for a StringWriter to capture what both Main calls print, and
            // it is restored before any assert runs.
            var writer = new StringWriter();
            TextWriter console = System.Console.Out;
            System.Console.SetOut(writer);
            int noArguments = RSetup.Program.Main(new string[0]);
            // Only /component is given, so the output must name /version, /language and /destdir,
            // each as a missing argument.
            int missing = RSetup.Program.Main(new[] { "/install", "/component", "SRO" });
            System.Console.SetOut(console);
            Assert.Equal((int)StatusCode.ShowUsage, noArguments);
            Assert.Contains("/CheckUrl /CheckCache /CheckMedia /Download /Install /Uninstall", writer.ToString());
            Assert.Equal((int)StatusCode.MissingOrInvalidArgs, missing);
            Assert.Contains("Missing required argument: /version", writer.ToString());
            Assert.Contains("Missing required argument: /language", writer.ToString());
            Assert.Contains("Missing required argument: /destdir", writer.ToString());

            string output, folder = TestFiles.NewFolder(), log = folder + "rsetup.log";
            Assert.Equal((int)StatusCode.MissingOrInvalidArgs, TestFiles.RSetup(out output, "/checkmedia", "SRO", "/mediadir", folder, "/bogus", "1"));
            Assert.Contains("Invalid argument: bogus", output);
            // Asking for both /client and /server in one run is refused as invalid.
            Assert.Equal((int)StatusCode.MissingOrInvalidArgs, TestFiles.RSetup(out output, "/checkmedia", "SRO", "/mediadir", folder, "/client", "/server"));
            Assert.Equal((int)StatusCode.MissingOrInvalidArgs, TestFiles.RSetup(out output, "/checkmedia", "XYZ", "/mediadir", folder, "/logfile", log));
            // FileShare.ReadWrite lets the log be read even if another handle still has it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string logged = reader.ReadToEnd();
                Assert.Contains("RSetup version", logged);
                Assert.Contains("Unknown component: XYZ", logged);
            }
        }

        [Fact]
        public void LanguageIsAnLcidOrACultureNameAndVersionGetsFourParts()
        {
            string folder = TestFiles.NewFolder();
            File.WriteAllText(folder + "SRO_9.3.0.0_1033.cab", "cab");
            // The lowercase "sro" still matches the SRO cab, and the culture name en-US resolves
            // to 1033 in the file name.
            Assert.Equal(0, RSetup.Program.Main(new[] { "/checkmedia", "/component", "sro", "/version", "9.3.0", "/language", "en-US", "/mediadir", folder }));
            // Version 9.3 is accepted and still finds the file named with 9.3.0.0.
            Assert.Equal(0, RSetup.Program.Main(new[] { "/checkmedia", "/component", "SRO", "/version", "9.3", "/language", "1033", "/mediadir", folder }));
            Assert.Equal((int)StatusCode.MissingOrInvalidArgs, RSetup.Program.Main(new[] { "/checkmedia", "/component", "SRO", "/version", "9.3.0", "/language", "no-such-culture", "/mediadir", folder }));
            // A number that is no known LCID is rejected just like an unknown culture name.
            Assert.Equal((int)StatusCode.MissingOrInvalidArgs, RSetup.Program.Main(new[] { "/checkmedia", "/component", "SRO", "/version", "9.3.0", "/language", "99999", "/mediadir", folder }));
        }
    }
}
