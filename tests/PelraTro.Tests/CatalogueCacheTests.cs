using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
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
            var sofa = (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(ProductConverterTests.ServerSofa());
            DataContainer.ClearAll();
            DataContainer.Sofas[sofa.id] = sofa;
            DataContainer.Fabrics["12"] = new FabricEntry { productId = 12, OfferId = "F-12", name = "Velvet Blue", colors = new[] { UIColors.синий } };
            DataContainer.Collections["30"] = new CollectionEntry { productId = 30, name = "Velvet", fabricIds = new[] { "12" } };
            DataContainer.Manufacturers["Фабрика"] = new ManufacturerEntry { id = "Фабрика", name = "Фабрика" };
            DataContainer.RolesToPermissionsCollection.AddRole(new RoleDto { Id = "dealer", Permissions = { new PermissionDto { Id = "client:view_self_projects" } } });

            await DataContainer.SaveAllDataToDisc();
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

            await collection.LoadTextures(() => finished = true);

            Assert.True(finished);
            Assert.False(collection.IsLoading);
        }
    }
}
