using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmConceBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server with mono on a free localhost port and keeps the
    /// lines it prints.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public string Port { get; private set; }
        private readonly List<string> lines = new List<string>();
        private Process server;

        public ServerFixture()
        {
            // Binding to port 0 lets the system pick a free loopback port. The listener is stopped
            // so the server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public string Output
        {
            get { lock (lines) { return string.Join("\n", lines); } }
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        private void Start()
        {
            // The test output folder sits under bin/<configuration>/<framework>, so its parent's
            // name, for example Debug, selects the matching server build.
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KNmConceServer/bin", configuration, "net48/KNmConceServer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + Port);
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            lock (lines) { lines.Clear(); }
            server = Process.Start(info);
            server.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) { lines.Add(e.Data); } };
            server.BeginOutputReadLine();
            // The server prints its first line only after its host opens, so this waits for it up
            // to 300 times 100 ms, 30 seconds in all.
            for (int i = 0; i < 300 && Output == ""; i++)
            {
                Thread.Sleep(100);
            }
            if (Output == "")
                throw new InvalidOperationException("The stand-in server did not start");
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}
