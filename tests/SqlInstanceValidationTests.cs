/*
 * Starts TdsServer on a free loopback port with login sa and password secret, then runs the
 * SQLInstanceValidation entry point against it. Without a password no result file appears; the
 * right password writes "1|" and a wrong one writes "0|".
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    public class SqlInstanceValidationTests
    {
        [Fact]
        public void WritesOneForTheServersLoginAndZeroOtherwise()
        {
            // Binding to port 0 lets the OS pick a free port, which is read and then released so
            // TdsServer can listen on it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new Thread(() => TdsServer.Program.Main(new[] { port.ToString(), "sa", "secret" })) { IsBackground = true }.Start();
            // Gives the background server thread time to start listening before the first
            // connection.
            Thread.Sleep(500);

            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            string result = folder + "SQLInstanceValidation.tmp";
            // The entry point is found by reflection and invoked with the argument array wrapped
            // in an object[].
            var main = typeof(SQLInstanceValidation.SqlProvider).Assembly.EntryPoint;

            // The server is given as address,port, after the output folder and the login.
            main.Invoke(null, new object[] { new[] { folder, "127.0.0.1," + port, "sa" } });
            Assert.False(File.Exists(result));

            main.Invoke(null, new object[] { new[] { folder, "127.0.0.1," + port, "sa", "secret" } });
            Assert.Equal("1|", File.ReadAllText(result));

            main.Invoke(null, new object[] { new[] { folder, "127.0.0.1," + port, "sa", "wrong" } });
            Assert.Equal("0|", File.ReadAllText(result));
        }
    }
}
