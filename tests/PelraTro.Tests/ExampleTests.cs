using System;
using System.IO;
using PelraTro.SelteVelCore;
using Session;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class ExampleTests
    {
        public ExampleTests(BackendFixture backend)
        {
        }

        [Fact]
        public void LoaderSyncsTheCatalogueIntoTheCacheAndAsksForTheMainScene()
        {
            SessionInfo.UserData.ResetAccountToAnonymous();
            DataContainer.ClearAll();
            Directory.Delete(DataContainer.PathToConfigs(), true);

            Assert.True(Example.Program.Run(TimeSpan.FromMinutes(3)));

            Assert.Contains("MainScene", SceneManager.Requested);
            Assert.All(new[] { "sofas.json", "fabrics.json", "collections.json", "lastUpdateData_V2.json", "last_update_time.json" },
                file => Assert.True(File.Exists(Path.Combine(DataContainer.PathToConfigs(), file)), file));
            var cache = Caching.defaultCache.path;
            Assert.True(File.Exists(Path.Combine(cache, "sofas", "oskar.obj")));
            Assert.True(File.Exists(Path.Combine(cache, "collections", "COL-VELVET.jpg")));
            Assert.True(File.Exists(Path.Combine(cache, "rapports", "Велюр", "FAB-V-BLUE.jpg")));
        }
    }
}
