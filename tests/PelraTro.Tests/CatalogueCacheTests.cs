/*
 * Exercises the local catalogue cache held in DataContainer's static dictionaries. It covers
 * writing the cache to disk and reading it back, reloading containers through SetEntries, texture
 * loading of collections, mip-map downscaling and picking a project's sofas. Because the
 * containers are static and shared, tests that read them first clear them or replace the entries
 * they check.
 */
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using UniRx.Async;
using Xunit;

namespace PelraTro.Tests
{
    public class CatalogueCacheTests
    {
        [Fact]
        public async Task CatalogueIsSavedToDiskAndReadBack()
        {
            Scene.ModelStorage();
            // Builds the sofa from ProductConverterTests' server product through the legacy
            // converter, so the name, model path, style and single variant price checked below
            // come from that product.
            var sofa = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(ProductConverterTests.ServerSofa());
            DataContainer.ClearAll();
            DataContainer.Sofas[sofa.id] = sofa;
            DataContainer.Fabrics["12"] = new FabricEntry { productId = 12, OfferId = "F-12", name = "Velvet Blue", colors = new[] { UIColors.синий } };
            DataContainer.Collections["30"] = new CollectionEntry { productId = 30, name = "Velvet", fabricIds = new[] { "12" } };
            DataContainer.Manufacturers["Фабрика"] = new ManufacturerEntry { id = "Фабрика", name = "Фабрика" };
            DataContainer.RolesToPermissionsCollection.AddRole(new RoleDto { Id = "dealer", Permissions = { new PermissionDto { Id = "client:view_self_projects" } } });

            await DataContainer.SaveAllDataToDisc();
            // Clearing between save and read means every value asserted afterwards had to come
            // back from the files, not from memory.
            DataContainer.ClearAll();
            await DataContainer.ReadAllDataFromDisk();

            var readSofa = DataContainer.Sofas[sofa.id];
            Assert.Equal(("Оскар", "models/oscar.obj", "Лофт"), (readSofa.name, readSofa.bundleDownloadUrl, readSofa.furniture_style));
            Assert.Equal(45000f, readSofa.VariantCollection.Single().price);
            Assert.Equal(new[] { UIColors.синий }, DataContainer.Fabrics["12"].colors);
            Assert.Equal(new[] { "12" }, DataContainer.Collections["30"].fabricIds);
            Assert.Equal("Фабрика", DataContainer.Manufacturers["Фабрика"].name);
            Assert.Equal(new[] { "client:view_self_projects" }, DataContainer.RolesToPermissionsCollection.GetPermissionsByRoleId("dealer"));
        }

        [Fact]
        public async Task CollectionWithoutFullSizeImageFinishesLoadingItsTextures()
        {
            var collection = new CollectionEntry { productId = 31, name = "NoImages" };
            var finished = false;

            // This collection has no texture storages at all, yet the completion callback must
            // still run and IsLoading must end false.
            await collection.LoadTextures(() => finished = true);

            Assert.True(finished);
            Assert.False(collection.IsLoading);

            var onlyMq = new CollectionEntry { productId = 32, name = "OnlyMQ" };
            // Only a medium-quality storage exists and its hash is stale; this half of the test
            // passes as long as LoadTexture for that quality completes without throwing.
            onlyMq.texturesStorage[ImageQuality.MQ] = new TextureStorage("content/collections/onlyMQ.jpg", "collections/onlyMQ.jpg", ImageQuality.MQ) { hash = "old" };
            await onlyMq.LoadTexture(ImageQuality.MQ);
        }

        [Fact]
        public void MipMapIsTheWholeImageScaledDown()
        {
            var original = new UnityEngine.Texture2D(12, 12);
            for (var x = 0; x < 12; x++)
            {
                for (var y = 0; y < 12; y++)
                {
                    original.SetPixel(x, y, x < 6 ? UnityEngine.Color.red : UnityEngine.Color.blue);
                }
            }

            // Columns 0 to 5 are red and 6 to 11 blue. MipMap quality scales the whole 12x12 image
            // to 2x2, so output column 1 covers source columns 6 to 11 and reads blue. The GUID
            // keeps each run's file path distinct.
            var mipMap = new TextureStorage(original, $"fabrics/mipmap{System.Guid.NewGuid():N}.jpg", ImageQuality.MipMap);

            Assert.Equal((2, 2, UnityEngine.Color.blue), (mipMap.Texture.width, mipMap.Texture.height, mipMap.Texture.GetPixel(1, 0)));
        }

        [Fact]
        public void ReloadedContainersSkipNullEntriesAndIndexFabricsByTheirCurrentNames()
        {
            // The null element is skipped, and the remaining collection is found by its productId
            // as a string key.
            DataContainer.Collections.SetEntries(new[] { null, new CollectionEntry { productId = 40, name = "Linen", fabricIds = new[] { "41" } } });
            Assert.Equal("Linen", DataContainer.Collections["40"].name);

            DataContainer.Fabrics.SetEntries(new[] { new FabricEntry { productId = 41, name = "Linen Grey" } });
            var reloaded = new FabricEntry { productId = 41, name = "Linen Grey" };
            // Reloading a fabric under the same name must rebind the name lookup to the new
            // object, and loading a set without that name must drop it, so the name index follows
            // the current entries after every SetEntries.
            DataContainer.Fabrics.SetEntries(new[] { reloaded });
            Assert.Same(reloaded, DataContainer.Fabrics.GetByName("Linen Grey"));
            DataContainer.Fabrics.SetEntries(new[] { new FabricEntry { productId = 42, name = "Linen Sand" } });
            Assert.Null(DataContainer.Fabrics.GetByName("Linen Grey"));
        }

        [Fact]
        public void ProjectSofaListTakesSofasWithoutAServerProduct()
        {
            DataContainer.ClearAll();
            DataContainer.Sofas["50"] = new SofaEntry { productId = 50, name = "Угловой", bundleName = "corner.obj" };

            // Sofa 50 exists only in the cache, with a local model name; a project listing product
            // 50 must still return it.
            var sofas = SofaEntryTools.GetSofasVariantsByProject(new ProjectData(new ProjectDto { Products = { new ProductIdDto { ProductId = 50 } } }));

            Assert.Equal("Угловой", Assert.Single(sofas).name);
        }
    }
}
