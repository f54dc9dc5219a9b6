/*
 * Tests the update command against a real loopback HTTP server that serves a folder's files,
 * pointing the terminal at it through RunIn. One test runs the terminal twice in the same folder,
 * so the second start shows what the update left on disk. The other tests cover a served version
 * equal to the terminal's own and an address with nothing listening.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace SplatyTerminal.Tests
{
    public class UpdateTests
    {
        // Serves the files under root on a free loopback port, as a static file server does.
        static HttpListener Serve(string root, out string address)
        {
            // Port 0 lets the OS pick a free port; the probe then releases it for HttpListener to
            // bind.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    // The request path maps straight to a file under root, e.g. /master/info.inf.
                    byte[] data = File.ReadAllBytes(Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/')));
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void UpdateInstallsTheServedVersion()
        {
            string dir = Terminal.NewFolder();
            string address;
            using (Serve(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/update-server"), out address))
            {
                string output = Terminal.RunIn(dir, address, "update");
                Assert.Contains("New version detected, updating SplatyScript...\nSplatyScript updated with sucess.", output);
            }
            // The second start in the same folder reads the installed 0.2-Alpha and flags the
            // 0.1-Alpha terminal as out-dated.
            string next = Terminal.RunIn(dir, null);
            Assert.Contains("SplatyScript Parser Version:0.2-Alpha\nTerminal ver:0.1-Alpha\nThis Terminal is out-dated.\n", next);
        }

        [Fact]
        public void UpdateFindsNothingWhenServedVersionIsOwn()
        {
            string root = Terminal.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "master"));
            // Serving the terminal's own 0.1-Alpha makes the check find nothing newer.
            File.WriteAllText(Path.Combine(root, "master", "info.inf"), "0.1-Alpha");
            string address;
            using (Serve(root, out address))
            {
                string output = Terminal.RunIn(Terminal.NewFolder(), address, "update");
                Assert.Contains("Checking for updates ...\nNo updates found. This is the last update.\n", output);
            }
        }

        [Fact]
        public void UpdateWithServerUnreachableKeepsTheSession()
        {
            string address;
            // Closing the listener at once leaves a free port that refuses connections, so the
            // update fails while the session continues.
            Serve(Terminal.NewFolder(), out address).Close();
            string output = Terminal.RunIn(Terminal.NewFolder(), address, "update", "println still%here");
            Assert.Contains("Checking for updates ...\nError while updating.\nstill here\n", output);
        }
    }
}
