using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelraTro.Tests
{
    /// <summary>
    /// The player's data folder of the test run, as the host sets it before the app starts: its settings.json
    /// points the app at the backend replacement on a free loopback port. The frame loop runs on a thread of its own.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string DataRoot { get; } = Path.Combine(Path.GetTempPath(), "pelratro-tests-" + Guid.NewGuid().ToString("N"));

        public static int BackendPort { get; } = FreePort();

        public static string RepoRoot { get; } = FindRepoRoot();

        public static string BackendUrl => $"http://127.0.0.1:{BackendPort}";

        [ModuleInitializer]
        internal static void Initialize()
        {
            UnityEngine.Application.DataRoot = DataRoot;
            UnityEngine.FrameLoop.EnsureRunning();
            Directory.CreateDirectory(UnityEngine.Application.streamingAssetsPath);
            File.WriteAllText(Path.Combine(UnityEngine.Application.streamingAssetsPath, "settings.json"),
                $"{{\"ServerUrl\":\"{BackendUrl}/\",\"ContentUrl\":\"{BackendUrl}/content\",\"UpdateContentRoot\":\"{BackendUrl}/content/update\","
                + $"\"YaDiskApiUrl\":\"{BackendUrl}/v1/disk/public/resources\"}}");
        }

        private static string FindRepoRoot()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "PelraTro.sln")))
            {
                folder = folder.Parent;
            }

            return folder.FullName;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
