/*
 * Runs the full catalogue import against the test backend. A generated CSV with cover and rapport
 * images is uploaded with CollectionUploadTool, and the created products, attachments and
 * manufacturers are read back. A sync then pulls the fabric into the local catalogue, where its
 * texture is checked, and a forced second upload must update the same products. The check runs
 * once for a local folder and once for a published disk folder, each with its own offer prefix.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Api2;
using PelraTro.UiWindows.AuthorizationWindow;
using Ru.Seltevel.Data.V2;
using Session;
using UniRx.Async;
using UnityEngine;
using Xunit;

namespace PelraTro.Tests
{
    [Collection("backend")]
    public class CatalogueImportTests
    {
        /// <summary>
        /// Shared backend fixture; only its DiskRoot is used, as the place the published-disk
        /// folder is written.
        /// </summary>
        private readonly BackendFixture _backend;

        public CatalogueImportTests(BackendFixture backend)
        {
            _backend = backend;
        }

        /// <summary>A catalogue as the import expects it: the CSV, collection covers and fabric rapports.</summary>
        private static string Catalogue(string folder, string prefix)
        {
            // Header of 39 placeholder cells, the same width Row always writes.
            var header = CsvCatalogueTests.Row(Enumerable.Range(0, 39).ToDictionary(i => i, i => "col" + i));
            File.WriteAllText(Path.Combine(folder, "catalogue.csv"), string.Join("\n", header,
                CsvCatalogueTests.Row(CsvCatalogueTests.Fabric(prefix + "F-1", prefix + "Blue", prefix + "Plush", "Велюр", "3")),
                CsvCatalogueTests.Row(CsvCatalogueTests.Fabric(prefix + "F-2", prefix + "Red", prefix + "Plush", "Велюр", "0"))));
            // The files follow the layout the import reads: covers under collections, and rapports
            // under rapports/<fabric type>/<collection>. The blue rapport carries a " (1)" suffix
            // and still must end up as the F-1 fabric's full-size attachment.
            Image(Path.Combine(folder, "collections", prefix + "Plush_cover.jpg"), Color.gray);
            Image(Path.Combine(folder, "rapports", "Велюр", prefix + "Plush", prefix + "Blue (1).jpg"), Color.blue);
            Image(Path.Combine(folder, "rapports", "Велюр", prefix + "Plush", prefix + "Red.jpg"), Color.red);
            return Path.Combine(folder, "catalogue.csv");
        }

        private static void Image(string path, Color color)
        {
            var texture = new Texture2D(8, 8);
            texture.SetPixels(Enumerable.Repeat(color, 64).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, texture.EncodeToJPG());
        }

        private static async Task<ProductDto[]> Products(params string[] offers)
        {
            var reply = await NetworkSenderV2.SendAsync(ClientApiV2.Get.products_by_offer_id, new IdsParams<string> { ids = offers });
            reply.CastThrowIfError();
            // Ordering by offer id fixes the positions the caller relies on: F-1, then F-2, then
            // the Plush collection, since F sorts before P.
            return reply.data.Values.OrderBy(p => p.OfferId).ToArray();
        }

        private static async Task ImportAndCheck(string prefix, CollectionUploadTool.Config config)
        {
            await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData("manager", "manager-password"));
            await new CollectionUploadTool().UploadCollection(config);

            var created = await Products(prefix + "Plush", prefix + "F-1", prefix + "F-2");
            Assert.Equal(new[] { prefix + "F-1", prefix + "F-2", prefix + "Plush" }, created.Select(p => p.OfferId));
            Assert.All(created, product => Assert.NotEmpty(product.Attachments));
            Assert.Contains(created[0].Attachments, a => a.Name == prefix + "BlueFullSize.jpg");
            // The collection's fabric_ids attribute must list both fabrics; the values are sorted
            // here so the comparison ignores the returned order.
            Assert.Equal(new[] { prefix + "F-1", prefix + "F-2" },
                created[2].Attributes.Single(a => a.Name == "fabric_ids").Values.Select(v => v.Value).OrderBy(v => v));
            var makers = await NetworkSenderV2.SendAsync(ClientApiV2.Get.manufacturers, new SortPageSizeUrlParam { size = 100 });
            // Manufacturers come from the CSV's comma-separated maker column, with the country
            // column stored as the address.
            Assert.Contains(makers.data.Values, m => m.Id == "Фабрика Б" && m.Address == "Турция");

            // Synced, the imported fabric is shown in the catalogue with its rapport, the texture a sofa part gets.
            Scene.ModelStorage();
            await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();
            var fabric = DataContainer.Fabrics.Values.Single(f => f.OfferId == prefix + "F-1");
            Texture texture = null;
            await fabric.Load((Texture loaded) => texture = loaded);
            Assert.True(fabric.IsShowByTextures);
            Assert.Same(texture, fabric.GetTexture(ImageQuality.FullSize));
            // A blue channel above 0.8 at the centre shows the blue rapport was applied; JPEG is
            // lossy, so exact equality isn't checked.
            Assert.True(((Texture2D)texture).GetPixel(4, 4).b > 0.8f);

            // With forced update, the second upload must modify the existing products: ids stay
            // equal and each UpdatedAt grows. Zip pairs the products correctly because Products
            // orders both lists by offer id.
            config.isForceUpdate = true;
            await new CollectionUploadTool().UploadCollection(config);
            var updated = await Products(prefix + "Plush", prefix + "F-1", prefix + "F-2");
            Assert.Equal(created.Select(p => p.ProductId), updated.Select(p => p.ProductId));
            Assert.All(updated.Zip(created), pair => Assert.True(pair.First.UpdatedAt > pair.Second.UpdatedAt));
        }

        [Fact]
        public async Task CatalogueFromALocalFolderIsCreatedThenUpdated()
        {
            var folder = Directory.CreateDirectory(Path.Combine(TestEnvironment.DataRoot, "import-local")).FullName;
            var csv = Catalogue(folder, "L-");
            await ImportAndCheck("L-", new CollectionUploadTool.Config { selectedFilePath = csv, selectedFolderPath = folder, isWriteLogToDisk = false });
        }

        [Fact]
        public async Task CatalogueFromAPublishedYandexDiskFolderIsCreatedThenUpdated()
        {
            // The folder name matches the last segment of the published-folder address below, so
            // the disk handler reads the files written here.
            var folder = Directory.CreateDirectory(Path.Combine(_backend.DiskRoot, "import-disk")).FullName;
            var csv = Catalogue(folder, "Y-");
            await ImportAndCheck("Y-", new CollectionUploadTool.Config
            {
                selectedFilePath = csv, selectedFolderPath = "https://disk.yandex.ru/d/import-disk",
                FileToolHandler = new YandexDiskFileToolHandler(), isWriteLogToDisk = false,
            });
        }
    }
}
