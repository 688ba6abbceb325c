/*
 * Runs stubs/AppServer with mono in the test output folder, on a loopback port that was free at
 * construction and with the User and Password the tests log in with. Every line of standard output
 * is collected. Start waits for the line that contains the port, and Stop then Start restarts the
 * server on that same port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmPlsoxBD.Tests
{
    /// <summary>
    /// Runs the stand-in application server (stubs/AppServer) as a child process on a free loopback port.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "ana";
        public const string Password = "secreto";
        public readonly string Port;
        readonly List<string> output = new List<string>();
        Process process;

        public StandIn()
        {
            // Port 0 lets the system pick a free port; the listener stops at once so the child can
            // bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public void Start()
        {
            // Cleared so that a restart waits for the new process's line, not the old one.
            lock (output) output.Clear();
            process = new Process();
            process.StartInfo = new ProcessStartInfo("mono", "AppServer.exe " + Port + " " + User + " " + Password)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            process.OutputDataReceived += (sender, e) => { lock (output) if (e.Data != null) output.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            if (!WaitForOutput(Port)) throw new TimeoutException("the stand-in did not start");
        }

        public bool WaitForOutput(string text)
        {
            // At most 100 polls 100 ms apart, about 10 seconds.
            for (int i = 0; i < 100; i++)
            {
                lock (output) if (output.Exists(line => line.Contains(text))) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            if (!process.HasExited) Stop();
        }
    }
}
