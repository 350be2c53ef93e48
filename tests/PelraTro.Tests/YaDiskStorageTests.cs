/*
 * Runs a YaDiskStorage client against a local backend server that serves a temporary directory
 * tree as the public disk. The tests check listing, path building, file reads, missing paths, a
 * failed download and retry delays. Each test gets a fresh tree and server from the constructor,
 * and Dispose stops the server before deleting the tree. The constructor sets the static
 * BASE_ADDRESS, so it affects every YaDiskStorage created afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Storage.Core.YaDisk;
using Xunit;

namespace PelraTro.Tests
{
    public class YaDiskStorageTests : IDisposable
    {
        private const string PublicUrl = "https://disk.yandex.ru/d/catalogue";

        private readonly string _diskRoot = Path.Combine(Path.GetTempPath(), "pelratro-disk-" + Guid.NewGuid().ToString("N"));
        private readonly BackendServer _server;

        public YaDiskStorageTests()
        {
            // Creating the nested folders also makes "rapports" a root entry, which is why the
            // root lists 24 items beside the 23 files.
            var folder = Directory.CreateDirectory(Path.Combine(_diskRoot, "catalogue", "rapports", "velvet"));
            for (var i = 0; i < 23; i++)
            {
                // The two-digit format gives names fabric00 to fabric22, so fabric22.jpg and
                // fabric21.jpg exist.
                File.WriteAllText(Path.Combine(_diskRoot, "catalogue", $"fabric{i:00}.jpg"), $"image {i}");
            }

            File.WriteAllText(Path.Combine(folder.FullName, "blue.png"), "blue");
            // The server reads the disk root from this argument, so it serves only this test's
            // tree.
            _server = new BackendServer("--DiskRoot=" + _diskRoot);
            YaDiskStorage.BASE_ADDRESS = _server.Url + "/v1/disk/public/resources";
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_diskRoot, true);
        }

        [Fact]
        public async Task BrowsesPagesReadsFilesAndMissesUnknownPaths()
        {
            var storage = new YaDiskStorage(PublicUrl);

            var root = await storage.GetItem("/");
            Assert.True(root.IsDir());
            var items = await root.GetItems();
            Assert.Equal(24, items.Length);
            Assert.Equal(23, items.Count(item => item.IsFile()));
            Assert.Equal("/fabric22.jpg", items.Single(item => item.Name == "fabric22.jpg").Path);

            var subfolder = await storage.GetItem("/rapports/velvet");
            var subItems = await subfolder.GetItems();
            Assert.Equal("/rapports/velvet/blue.png", Assert.Single(subItems).Path);

            var file = await storage.GetItem("/fabric21.jpg");
            Assert.True(file.IsFile());
            Assert.Equal("image 21", Encoding.UTF8.GetString(await file.Read()));

            Assert.False((await storage.GetItem("/rapports/linen")).Exists());
            Assert.False((await new YaDiskStorage("https://disk.yandex.ru/d/unknown").GetItem("/")).Exists());
        }

        [Fact]
        public async Task FailedDownloadThrowsAndFailedRequestsWaitBeforeTheNextAttempt()
        {
            var file = await new YaDiskStorage(PublicUrl).GetItem("/fabric00.jpg");
            // The file is deleted after GetItem has succeeded, so only the later Read meets the
            // missing file and is expected to throw.
            File.Delete(Path.Combine(_diskRoot, "catalogue", "fabric00.jpg"));
            await Assert.ThrowsAsync<Exception>(() => file.Read());

            // A free port with nothing listening makes every request fail.
            YaDiskStorage.BASE_ADDRESS = $"http://127.0.0.1:{TestEnvironment.FreePort()}/v1/disk/public/resources";
            var storage = new YaDiskStorage(PublicUrl) { repeatCount = 3, repeatDelay = TimeSpan.FromMilliseconds(300) };
            var watch = Stopwatch.StartNew();
            await Assert.ThrowsAsync<Exception>(() => storage.GetItem("/"));
            // Three attempts 300 ms apart give two waits, about 600 ms, so the 500 ms bound holds
            // only if the delays really happen.
            Assert.True(watch.ElapsedMilliseconds >= 500);
        }
    }
}
