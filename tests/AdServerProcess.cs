/*
 * Runs the ad server program as a child "dotnet" process on a loopback port that was free, and
 * keeps every line it prints so tests can count or find them. Start sets
 * WebRequest.DefaultWebProxy to that port, which routes the library's web requests to the child
 * process. The constructor returns only after a printed line contains "listening". The child is
 * killed on Dispose or when the test process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Tests
{
    /// <summary>
    /// The ad server stand-in on a free loopback port, with the lines it prints; the library reaches
    /// it through the proxy setting.
    /// </summary>
    internal sealed class AdServerProcess : IDisposable
    {
        private readonly Process mProcess;
        private readonly List<string> mLines = new List<string>();

        private AdServerProcess(string adsFile)
        {
            // Port 0 lets the operating system choose a free port. The listener is stopped right
            // away so the child process can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path("AdServer"));
            start.ArgumentList.Add(Port.ToString());
            if (adsFile != null)
            {
                start.ArgumentList.Add("--ads");
                start.ArgumentList.Add(adsFile);
            }
            mProcess = Process.Start(start);
            // Output lines arrive on another thread while tests read the list, so every access
            // locks mLines. A null Data value, which comes at the end of the stream, is stored as
            // an empty line.
            mProcess.OutputDataReceived += (sender, e) =>
            {
                lock (mLines)
                {
                    mLines.Add(e.Data ?? string.Empty);
                }
            };
            // No OutputDataReceived events are raised until the asynchronous read is started.
            mProcess.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Dispose();
            Device.Until(() => Count("listening") > 0, "the ad server to listen");
        }

        internal int Port { get; private set; }

        /// <summary>
        /// Program paths come from AssemblyMetadata attributes on the test assembly. First throws
        /// if no attribute has the key.
        /// </summary>
        internal static string Path(string key)
        {
            return typeof(AdServerProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;
        }

        internal static AdServerProcess Start(string adsFile = null)
        {
            AdServerProcess server = new AdServerProcess(adsFile);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            return server;
        }

        internal int Count(string text)
        {
            lock (mLines)
            {
                return mLines.Count(l => l.Contains(text));
            }
        }

        internal string Line(string text)
        {
            lock (mLines)
            {
                return mLines.LastOrDefault(l => l.Contains(text));
            }
        }

        /// <summary>
        /// The HasExited check keeps a second Dispose, such as the one at process exit, from
        /// calling Kill on a process that is already gone.
        /// </summary>
        public void Dispose()
        {
            if (!mProcess.HasExited)
            {
                mProcess.Kill();
            }
        }
    }
}
