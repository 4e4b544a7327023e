/*
 * Test helper that serves local files over HTTP on a free loopback port. A background thread
 * answers each request by its path: a registered path gets the file with its content type, length
 * and Last-Modified header, HEAD gets headers only, and any other path gets 404. Add records the
 * file and writes <component>_DownloadUrl under the per-user RSetup key. Dispose stops the
 * listener and deletes that whole key, so each instance must be disposed to leave the registry as
 * it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;

namespace Tests
{
    /// <summary>
    /// Serves packages on 127.0.0.1 with a content type and a Last-Modified time, and points
    /// RSetup's per-user download URL of each component at them.
    /// </summary>
    internal sealed class PackageServer : IDisposable
    {
        private const string RSetupKey = @"SOFTWARE\Microsoft\RSetup";
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Tuple<string, string>> packages = new Dictionary<string, Tuple<string, string>>();
        private readonly string url;

        public PackageServer()
        {
            // Port 0 lets the OS choose a free port. The probe is stopped again so that
            // HttpListener can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Defaults to ten minutes before the server was built. Set it before a request to change
        /// the header that request gets.
        /// </summary>
        public DateTime LastModified { get; set; } = DateTime.UtcNow.AddMinutes(-10);

        /// <summary>
        /// Serves the file as the component's package.
        /// </summary>
        public void Add(string component, string file, string contentType)
        {
            // Keys are request paths, so component X is served at url + "X". Adding the same
            // component again replaces its file and content type.
            packages["/" + component] = Tuple.Create(file, contentType);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RSetupKey))
            {
                key.SetValue(component + "_DownloadUrl", url + component);
            }
        }

        public void Dispose()
        {
            listener.Close();
            // Passing false means no exception is thrown when the key is already gone.
            Registry.CurrentUser.DeleteSubKeyTree(RSetupKey, false);
        }

        private void Serve()
        {
            // The loop runs until Dispose closes the listener. GetContext then throws
            // HttpListenerException or ObjectDisposedException, and the catch below ends the
            // thread quietly.
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    Tuple<string, string> package;
                    using (HttpListenerResponse response = context.Response)
                    {
                        if (!packages.TryGetValue(context.Request.Url.AbsolutePath, out package))
                        {
                            response.StatusCode = 404;
                            // The using block still disposes the response on continue, which sends
                            // the 404.
                            continue;
                        }

                        response.ContentType = package.Item2;
                        // The "R" format writes the RFC 1123 form HTTP expects. It does not
                        // convert the value, so LastModified should be UTC.
                        response.AddHeader("Last-Modified", LastModified.ToString("R"));
                        byte[] body = File.ReadAllBytes(package.Item1);
                        response.ContentLength64 = body.Length;
                        // A HEAD request, as Utilities.GetWebHeaderValue sends, still sees the
                        // full Content-Length but no body.
                        if (context.Request.HttpMethod != "HEAD")
                        {
                            response.OutputStream.Write(body, 0, body.Length);
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
            }
        }
    }
}
