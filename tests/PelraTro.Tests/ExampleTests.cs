/*
 * Drives the startup loader end to end against the test backend. The first test runs the example
 * program from an empty state, then checks that the catalogue files and downloaded assets land in
 * the cache and that the main scene is requested. The second builds the loader UI by hand, starts
 * a download and presses skip, after which the main scene must not be requested.
 * SceneManager.Requested records the requested scene names.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using Session;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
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
            // With the user anonymous, the containers cleared and the config folder deleted, the
            // loader has to fetch everything from the server.
            Directory.Delete(DataContainer.PathToConfigs(), true);

            Assert.True(Example.Program.Run(TimeSpan.FromMinutes(3)));

            Assert.Contains("MainScene", SceneManager.Requested);
            Assert.All(new[] { "sofas.json", "fabrics.json", "collections.json", "lastUpdateData_V2.json", "last_update_time.json" },
                file => Assert.True(File.Exists(Path.Combine(DataContainer.PathToConfigs(), file)), file));
            var cache = Caching.defaultCache.path;
            // Downloaded assets sit in Unity's default cache under sofas, collections and
            // rapports/<fabric type>.
            Assert.True(File.Exists(Path.Combine(cache, "sofas", "oskar.obj")));
            Assert.True(File.Exists(Path.Combine(cache, "collections", "COL-VELVET.jpg")));
            Assert.True(File.Exists(Path.Combine(cache, "rapports", "Велюр", "FAB-V-BLUE.jpg")));
        }

        [Fact]
        public async Task SkippingTheDownloadStopsItWithoutAskingForTheMainScene()
        {
            SessionInfo.UserData.ResetAccountToAnonymous();
            // Requested is cleared on the main thread, so a request left by an earlier test can't
            // decide the final check.
            await Scene.OnMainThread(() =>
            {
                SceneManager.Requested.Clear();
                return Task.CompletedTask;
            });
            var loader = Scene.Build<UIBackendDataLoader>(("_sliderLoading", typeof(Slider)), ("_buttonSkip", typeof(Button)), ("_buttonExit", typeof(Button)),
                ("_textLoadingValue", typeof(TMPro.TextMeshProUGUI)), ("TextLoadingPath", typeof(Text)), ("TextLoadingInformation", typeof(Text)),
                ("progressInfo", typeof(Text)), ("_loadPanel", typeof(GameObject)), ("_modalPanel", typeof(GameObject)), ("_buttonModalUpdate", typeof(Button)),
                ("_buttonModalRun", typeof(Button)), ("_internetActivityIndicator", typeof(InternetActivityIndicator)));
            var mainScene = new PelraTro.SelteVelCore.Common.Lib.SceneReference();
            Scene.Wire(mainScene, "sceneName", "MainScene");
            Scene.Wire(loader, "_mainScene", mainScene);
            Scene.Wire(loader, "_messageWindowSceneLoader", Scene.MessageWindowLoader(loader.gameObject));
            var progress = (Text)Scene.Field(loader, "progressInfo");

            // Waits for the update prompt and accepts it. It then waits for the first progress
            // text, the sign that the download is running, and only then presses skip.
            Assert.True(FrameLoop.Run(() => ((GameObject)Scene.Field(loader, "_modalPanel")).activeSelf, TimeSpan.FromSeconds(30)));
            await Scene.OnMainThread(() =>
            {
                ((Button)Scene.Field(loader, "_buttonModalUpdate")).onClick.Invoke();
                return Task.CompletedTask;
            });
            Assert.True(FrameLoop.Run(() => !string.IsNullOrEmpty(progress.text), TimeSpan.FromSeconds(30)));
            await Scene.OnMainThread(() =>
            {
                ((Button)Scene.Field(loader, "_buttonSkip")).onClick.Invoke();
                return Task.CompletedTask;
            });

            Assert.True(FrameLoop.Run(() => progress.text == "Теперь все, точно все...", TimeSpan.FromMinutes(2)));
            // The extra half second gives any late scene request time to show up before asserting
            // there was none.
            await Task.Delay(500);
            Assert.DoesNotContain("MainScene", SceneManager.Requested);
        }
    }
}
