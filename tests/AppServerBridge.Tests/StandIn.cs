/*
 * Runs the stub AppServer.exe under mono as a child process on a port chosen once per instance.
 * Start can be called again to restart it on that same port, so a proxy keeps pointing at a server
 * that goes away and comes back. Connect builds proxies aimed at it, logged in with the fixed
 * credentials unless asked not to. Start calls Dispose first, which kills any running process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace AppServerBridge.Tests
{
    /// <summary>Runs the application server stand-in under Mono on a free loopback port.</summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "tester", Password = "s3cret";
        /// <summary>
        /// The port is chosen once here and kept across every Start.
        /// </summary>
        public readonly string Port = FreePort();
        Process process;

        public StandIn() => Start(Password);

        public static string FreePort()
        {
            // Port 0 lets the operating system pick a free port, which is read back and released
            // for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        /// <summary>Ends the running stand-in, if any, and starts a new one on the same port.</summary>
        public void Start(string password)
        {
            Dispose();
            var baseDir = new DirectoryInfo(AppContext.BaseDirectory);
            // Goes up five folders from the test output folder to the repository root, then into
            // the stub's bin folder whose configuration folder has the same name as the one above
            // the test output folder.
            string exe = Path.Combine(baseDir.FullName, "../../../../../stubs/AppServer/bin", baseDir.Parent.Name, "net48/AppServer.exe");
            // Standard input is redirected and never closed, so the stub's ReadToEnd blocks and
            // keeps it running until it is killed.
            process = Process.Start(new ProcessStartInfo("mono", $"{exe} {Port} {User} {password}")
                { RedirectStandardInput = true, RedirectStandardOutput = true });
            // The stub prints one line only after its host has opened, so Start returns only once
            // the server can accept connections.
            process.StandardOutput.ReadLine();
        }

        public AppServerProxy Connect(bool login = true)
        {
            var proxy = new AppServerProxy();
            proxy.Set_Appserver("localhost", Port);
            // The login result is ignored; a proxy that needs its outcome logs in itself.
            if (login)
                proxy.ProgramLogin(new object[] { User, Password }, out _, out _);
            return proxy;
        }

        public void Dispose()
        {
            // At construction, Start calls this before any process exists.
            if (process == null)
                return;
            process.Kill();
            // Waiting for the exit ensures the old process is gone before a new one binds the same
            // port.
            process.WaitForExit();
        }
    }
}
