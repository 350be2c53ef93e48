using System;
using System.IO;
using Xunit;

namespace PelraTro.Tests
{
    /// <summary>The backend replacement that settings.json points the app at, shared by the tests that talk to it.</summary>
    public sealed class BackendFixture : IDisposable
    {
        /// <summary>
        /// Uses the fixed TestEnvironment.BackendPort, not a free one, because the app's settings
        /// point there. Outbox and DiskRoot under DataRoot are passed to the backend as settings.
        /// </summary>
        public BackendFixture()
        {
            Outbox = Path.Combine(TestEnvironment.DataRoot, "outbox");
            DiskRoot = Path.Combine(TestEnvironment.DataRoot, "disk");
            Server = new BackendServer(TestEnvironment.BackendPort, "--Outbox=" + Outbox, "--DiskRoot=" + DiskRoot);
        }

        public BackendServer Server { get; }

        public string Outbox { get; }

        public string DiskRoot { get; }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Every class in the "backend" collection shares one fixture instance, and xUnit runs those
    /// classes one after another, never in parallel.
    /// </summary>
    [CollectionDefinition("backend")]
    public sealed class BackendCollection : ICollectionFixture<BackendFixture>
    {
    }
}
