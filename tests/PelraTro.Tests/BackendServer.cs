/*
 * Starts the backend as a child dotnet process and blocks until a TCP connection to its port
 * succeeds, so requests can go out as soon as the constructor returns. The dll path comes from an
 * assembly metadata entry named BackendDll. The dll is followed by --urls with this server's URL,
 * then by each setting string as given. Dispose kills the process tree and waits for it to end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace PelraTro.Tests
{
    /// <summary>Runs stubs/Backend on a free loopback port for the length of a test class.</summary>
    public sealed class BackendServer : IDisposable
    {
        private readonly Process _process;

        public BackendServer(params string[] settings) : this(TestEnvironment.FreePort(), settings)
        {
        }

        public BackendServer(int port, params string[] settings)
        {
            Port = port;

            // Single throws unless the test assembly carries exactly one metadata entry with the
            // key BackendDll.
            var dll = typeof(BackendServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(a => a.Key == "BackendDll").Value;
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            start.ArgumentList.Add(dll);
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(Url);
            foreach (var setting in settings)
            {
                start.ArgumentList.Add(setting);
            }

            _process = Process.Start(start);
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // Tries to connect every 100 ms. The exception filter stops catching once 30 seconds
            // have passed or the process has exited, so a backend that never listens makes the
            // constructor throw instead of looping forever.
            while (true)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (DateTime.UtcNow < deadline && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        public void Dispose()
        {
            // Kill(true) also ends the process's children. WaitForExit keeps Dispose from
            // returning before the process is gone.
            _process.Kill(true);
            _process.WaitForExit();
        }
    }
}
