/*
 * Runs RSetup in two steps: SetupHelper reads the arguments first, then executes against the full
 * command line. The outcome becomes the process exit code.
 */
using System;

namespace RSetup
{
    public static class Program
    {
        /// <summary>
        /// Exits 0, RebootRequired when the installer needs a reboot, or the SetupException's
        /// exit status.
        /// </summary>
        public static int Main(string[] args)
        {
            var setupHelper = new SetupHelper();
            try
            {
                setupHelper.Initialize(args);
                // A true result from Execute gives 3010 and false gives 0.
                return (int)(setupHelper.Execute(Environment.CommandLine) ? SetupException.StatusCode.RebootRequired : SetupException.StatusCode.Success);
            }
            catch (SetupException e)
            {
                if (e.ExitCode == (int)SetupException.StatusCode.ShowUsage)
                {
                    // Only exit status 1 prints the usage text.
                    Console.WriteLine(Properties.Messages.Usage);
                }

                return e.ExitCode;
            }
        }
    }
}
