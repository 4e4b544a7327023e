/*
 * Helpers shared by the test classes: temp folders, compiled programs that record their arguments,
 * cab files built with gcab, external processes, and in-process RSetup runs with captured console
 * output. The assembly attribute turns off parallel test runs; RSetup runs swap the process-wide
 * Console.Out, and the tests share one registry key and shortcut folder.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Test input: folders, programs, cabinets, and RSetup runs in this process.
    /// </summary>
    internal static class TestFiles
    {
        public const string Version = "9.3.0";

        public static string NewFolder()
        {
            // A random name under the temp path, with a trailing separator so callers can append
            // file names directly.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs RSetup.Program.Main with the component's version 9.3.0 and language 1033.
        /// </summary>
        public static int RSetup(out string output, string action, string component, params string[] arguments)
        {
            var writer = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(writer);
            // The finally block restores the console and sets output even if Main throws.
            try
            {
                return global::RSetup.Program.Main(new[] { action, "/component", component, "/version", Version, "/language", "1033" }.Concat(arguments).ToArray());
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        /// <summary>
        /// A program that writes its arguments to path + ".args" and exits with exitCode.
        /// </summary>
        public static void MakeProgram(string path, int exitCode)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string source = "class P { static int Main(string[] a) { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".args\", string.Join(\" \", a)); return " + exitCode + "; } }";
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = path }, source);
            // Any compile error fails the calling test.
            Assert.Empty(results.Errors);
        }

        /// <summary>
        /// A cabinet of every file below the folder, with their relative paths.
        /// </summary>
        public static void MakeCab(string cabFile, string folder)
        {
            // Strips the folder prefix from each file, so folder must end with a separator:
            // folder/etc/Rprofile.site becomes "etc/Rprofile.site".
            string files = string.Join(" ", Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => "\"" + f.Substring(folder.Length) + "\""));
            // gcab runs with folder as its working directory, so those relative paths resolve and
            // are stored as they are.
            Run("gcab", "-c \"" + cabFile + "\" " + files, folder);
        }

        public static string Run(string program, string arguments, string workingDirectory = "")
        {
            // An empty workingDirectory leaves the current directory in effect.
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = workingDirectory };
            using (Process process = Process.Start(startInfo))
            {
                // Stdout is read to the end before WaitForExit, so a child that fills the pipe
                // cannot block while this process waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit fails the test with the program, its arguments and its output.
                Assert.True(process.ExitCode == 0, program + " " + arguments + ": " + output);
                return output;
            }
        }
    }
}
