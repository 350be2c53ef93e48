/*
 * Tests saving a configured sofa from the export window, both locally as a variant and to the
 * server, plus two SofaController behaviours. Stage logs in, syncs, picks project 1 and sofa 101,
 * loads the sofa's model on the main thread and builds the minimal scene objects that the
 * controllers and window read. Press clicks a window button and waits for the job to end. Stage
 * sets the seat tiling to 3 by 3, and the variant and server tests check that this value comes
 * back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiWindows.AuthorizationWindow;
using PelraTro.UiWindows.ConfigViewSofa;
using Ru.Seltevel.Data.V2;
using Session;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class ExportTests
    {
        public ExportTests(BackendFixture backend)
        {
        }

        /// <summary>The main scene's part that saving reads: the sofa on stage, its controllers, the cameras and the export window.</summary>
        private static async Task<UIExportWindow> Stage()
        {
            Scene.ModelStorage();
            await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData("manager", "manager-password"));
            await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();
            SessionInfo.CurrentProject = SessionInfo.ProjectsCollection.GetProjectById(1);
            var sofa = DataContainer.Sofas["101"];
            SessionInfo.CurrentSofa = sofa;
            await Scene.OnMainThread(async () => await sofa.LoadObject(sofa.LoadAction, model => { }));

            var stage = new GameObject("Stage");
            // The controller, cameras and light objects are created only when SofaController has
            // no instance yet, so later tests in the same process reuse the first test's stage;
            // DatabaseUI is handled the same way.
            if (SofaController.instance == null)
            {
                Scene.Wire(stage.AddComponent<SofaController>(), "_sofaContainer", stage.transform);
                var light = stage.AddComponent<SofaColorAndLightController>();
                light.enabled = false;
                var wall = new GameObject("Wall").AddComponent<ChangeWallColor>();
                Scene.Wire(wall, "_wall", wall.gameObject.AddComponent<MeshRenderer>());
                Scene.Wire(light, "changeWallColor", wall);
                Scene.Wire(light, "_backgroundImageTo3d", Scene.Build<BackgroundImageTo3d>(("_rootContent", typeof(Transform)), ("_groundModel", typeof(Transform))));
                stage.AddComponent<SofaMoveController>();
                new GameObject("MainCamera").AddComponent<Camera>();
                ScreenCapExporter.renderCamera1 = new GameObject("ScreenShotCamera").AddComponent<Camera>();
                ScreenCapExporter.backCamera2 = new GameObject("BackCamera").AddComponent<Camera>();
            }

            if (DatabaseUI.Instance == null)
            {
                new GameObject("DatabaseUI").AddComponent<DatabaseUI>();
            }

            SofaController.UpdateSofaModelPartOne(sofa, sofa.BundleObject);
            // A seat tiling of 3 by 3 is the marker the saving tests look for, as the part tiling
            // and as "x": 3 in the server's texture_config.
            sofa.BundleObject.GetComponentsInChildren<Renderer>(true).Single(r => r.name == "seat").material.mainTextureScale = new Vector2(3, 3);
            var window = Scene.Build<UIExportWindow>(("_buttonExit", typeof(Button)), ("_buttonUploadToServer", typeof(Button)),
                ("_buttonSaveToVariant", typeof(Button)), ("_isContentLocalFabric", typeof(GameObject)));
            var menu = new GameObject("MenuManager");
            // The menu object is inactive before MenuManager is added, so Unity doesn't run its
            // Awake yet. The private static _instance is then set by reflection so that
            // MenuManager.Instance returns this manager.
            menu.SetActive(false);
            var manager = menu.AddComponent<MenuManager>();
            Scene.Wire(manager, "_messageWindow", Scene.Build<UIMessageWindow>(("_messageWindow", typeof(GameObject)), ("_messageText", typeof(Text)),
                ("_yesButton", typeof(Button)), ("_noButton", typeof(Button)), ("_textYesButton", typeof(Text)), ("_textNoButton", typeof(Text))));
            typeof(MenuManager).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, manager);
            await Scene.OnMainThread(() =>
            {
                window.Init(manager);
                return Task.CompletedTask;
            });
            return window;
        }

        /// <summary>Presses a button of the window and waits until the window's job has ended and its buttons are back.</summary>
        private static async Task Press(UIExportWindow window, string button)
        {
            var exit = (Button)Scene.Field(window, "_buttonExit");
            await Scene.OnMainThread(() =>
            {
                ((Button)Scene.Field(window, button)).onClick.Invoke();
                return Task.CompletedTask;
            });
            // The exit button turns interactable again when the job ends. After 20 seconds the
            // loop gives up without failing, and the caller's assertions report the problem.
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!exit.interactable && DateTime.UtcNow < deadline)
            {
                await Task.Delay(50);
            }
        }

        [Fact]
        public async Task ConfiguredSofaIsSavedAsALocalVariant()
        {
            var window = await Stage();
            var before = DataContainer.Sofas.Keys.ToList();

            await Press(window, "_buttonSaveToVariant");

            // The variant is the one sofa whose key wasn't there before the press.
            var variant = DataContainer.Sofas.Values.Single(s => !before.Contains(s.id));
            Assert.Equal(("101", 1), (variant.superId, variant.variantProjectId));
            // The local variant gets a negative productId, with superId pointing at sofa 101 and
            // variantProjectId at project 1.
            Assert.True(variant.productId < 0);
            Assert.Equal(new Vector2(3, 3), variant.parts.Single(p => p.partName == "seat").tiling);
            // The picture is written under the local cache, and the variant's id into the user's
            // sofas_variants.json.
            Assert.True(File.Exists(Path.Combine(SessionInfo.LocalCachePath, variant.texturesStorage[ImageQuality.FullSize].Path)));
            Assert.Contains(variant.id, File.ReadAllText(SessionInfo.PathToUserFolder("sofas_variants.json")));
        }

        [Fact]
        public async Task ModelPieceThatTheSofaDoesNotListGetsAPartWhenDressed()
        {
            await Stage();
            var sofa = SessionInfo.CurrentSofa;
            // With the seat part removed, dressing the model must add exactly one part for the
            // seat piece found in the model.
            sofa.parts.RemoveAll(p => p.partName == "seat");

            await Scene.OnMainThread(async () => await SofaController.UpdateSofaPieces(sofa));

            Assert.Single(sofa.parts, p => p.partName == "seat");
        }

        [Fact]
        public async Task AdsViewSwitchesToASofaShownOnAdsAndReportsIt()
        {
            await Stage();
            foreach (var sofa in DataContainer.Sofas.Values)
            {
                sofa.showOnAds = sofa.id == "101";
            }

            await DataContainer.Sofas.SaveToJsonAsync();

            for (var i = 0; i < 4; i++)
            {
                SofaEntry shown = null;
                // The choice is random, so four draws with only sofa 101 marked for ads check that
                // no other sofa comes up.
                await Scene.OnMainThread(async () => await SofaController.SwitchToRandomSofa(true, sofa => shown = sofa));
                Assert.Equal("101", shown?.id);
            }
        }

        [Fact]
        public async Task VariantTheServerRejectsStaysLocalAndTheWindowComesBack()
        {
            var window = await Stage();
            await Press(window, "_buttonSaveToVariant");
            var variant = SessionInfo.CurrentSofa;
            // Switching to project 999, which the server rejects, makes the upload fail. The
            // variant keeps superId 101, the exit button comes back, and the message window shows
            // an error text.
            SessionInfo.CurrentProject = new ProjectData(new ProjectDto { Id = 999 });

            await Press(window, "_buttonUploadToServer");

            Assert.Equal("101", variant.superId);
            Assert.True(((Button)Scene.Field(window, "_buttonExit")).interactable);
            Assert.Contains("Ошибка", ((Text)Scene.Field(Scene.Field(MenuManager.Instance, "_messageWindow"), "_messageText")).text);
        }

        [Fact]
        public async Task ConfiguredSofaIsSavedToTheServerWithItsPicture()
        {
            var window = await Stage();

            await Press(window, "_buttonUploadToServer");

            // The product is read back straight from the REST endpoint with the session's bearer
            // token, bypassing the client's own sync code.
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", SessionInfo.UserData.Token);
            var saved = ProductGetAllResponse.Parser.ParseJson(await http.GetStringAsync($"{TestEnvironment.BackendUrl}/api/v2/products/list?id=101")).Values[0];

            Assert.Contains(saved.Attachments, a => a.Name == "oskar101FullSize.jpg");
            var parts = saved.Attributes.Single(a => a.Name == "parts").Values;
            Assert.Contains("\"x\": 3", parts.Single(p => p.Value == "seat").Attributes.Single(a => a.Name == "texture_config").Values[0].Value);

            // After a sync the sofa list and the order show the new picture.
            await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();
            Assert.EndsWith("oskar101FullSize.jpg", DataContainer.Sofas["101"].texturesStorage[ImageQuality.FullSize].Path);
        }
    }
}
