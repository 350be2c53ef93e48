using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Crosstales.FB;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Data.Entry;
using TMPro;
using UnityEngine;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class ScreenAndChangeLogTests
    {
        public ScreenAndChangeLogTests(BackendFixture backend)
        {
        }

        [Fact]
        public async Task ChangeLogIsDownloadedWithItsVersionLinesInBold()
        {
            var window = Scene.Build<ChangeLogWindow>(("_changeLogText", typeof(TextMeshProUGUI)), ("_loader", typeof(Transform)));
            var text = (TextMeshProUGUI)Scene.Field(window, "_changeLogText");

            window.ShowChangeLog();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (string.IsNullOrEmpty(text.text) && DateTime.UtcNow < deadline)
            {
                await Task.Delay(10);
            }

            var lines = text.text.Split(Environment.NewLine);
            Assert.Equal("<b>=Версия 2.4=</b>", lines[0]);
            Assert.Equal("Каталог тканей: коллекции Velvet и Jacquard.", lines[1]);
            Assert.Equal("<b>=Версия 2.3=</b>", lines[3]);
        }

        [Fact]
        public async Task ScreenshotIsNamedAfterMakerSofaAndCollectionsAndItsFolderIsRemembered()
        {
            Scene.ModelStorage();
            DataContainer.Manufacturers["Фабрика А"] = new ManufacturerEntry { id = "Фабрика А", name = "Фабрика А" };
            DataContainer.Fabrics["301"] = new FabricEntry { productId = 301, name = "Velvet Blue", type = FabricType.Велюр };
            DataContainer.Collections["201"] = new CollectionEntry { productId = 201, name = "Velvet", fabricProductId = new[] { "301" } };
            var sofa = new SofaEntry { name = "Оскар", manufacturerId = "Фабрика А" };
            sofa.parts.Add(new SofaEntry.SofaPart { partName = "seat", fabricId = "301" });
            new GameObject("MainCamera").AddComponent<Camera>();
            ScreenCapExporter.renderCamera1 = new GameObject("ScreenShotCamera").AddComponent<Camera>();
            ScreenCapExporter.backCamera2 = new GameObject("BackCamera").AddComponent<Camera>();
            var folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.DataRoot, "shots")).FullName;
            Directory.CreateDirectory(DataContainer.PathToConfigs());
            File.Delete(Paths.screenshotDirectoryFullPath);
            FileBrowser.NextPath = Path.Combine(folder, "shot.jpg");
            var config = new ScreenShotConfigData { currentSofa = sofa, formatImage = ScreenShotFormat.JPG, imageSize = new Vector2Int(64, 36) };

            await ScreenCapExporter.CreateScreenCapWithDelay(config);

            Assert.Equal("Фабрика А_Оскар_Velvet_large_64x36.jpg", FileBrowser.LastSave.defaultName);
            Assert.True(File.Exists(FileBrowser.NextPath));
            Assert.Equal(folder, File.ReadAllText(Paths.screenshotDirectoryFullPath));

            typeof(ScreenCapExporter).GetField("defaultDirectory", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            FileBrowser.NextPath = "";
            await ScreenCapExporter.CreateScreenCapWithDelay(config);
            Assert.Equal(folder, FileBrowser.LastSave.directory);
        }
    }
}
