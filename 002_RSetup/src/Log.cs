using System;
using System.Globalization;
using System.IO;

namespace RSetup
{
    /// <summary>
    /// Writes each message to the console, and to the log file once one is opened.
    /// </summary>
    public static class Log
    {
        private static StreamWriter logWriter;

        public static void Open(string logFile)
        {
            logWriter = new StreamWriter(logFile, true) { AutoFlush = true };
        }

        public static void WriteLog(LogLevel level, string message)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, level, message);
            Console.WriteLine(line);
            if (logWriter != null)
            {
                logWriter.WriteLine(line);
            }
        }
    }
}
