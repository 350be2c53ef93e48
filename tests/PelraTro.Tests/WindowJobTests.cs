using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Crosstales.FB;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using Session;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Windows.DescriptionWindow;
using Windows.DescriptionWindow.Configurator;
using Xunit;

namespace PelraTro.Tests
{
    public class WindowJobTests
    {
        private static SofaEntry Sofa(params (string name, string value, float price)[] variants)
        {
            Scene.ModelStorage();
            var dto = ProductConverterTests.ServerSofa();
            dto.Variants.Clear();
            foreach (var (name, value, price) in variants)
            {
                dto.Variants.Add(new ProductVariantDto { Price = price, Attributes = { ProductConverterTests.Attribute(name, value) } });
            }

            dto.Attributes.Add(ProductConverterTests.Attribute("armrest", "true"));
            dto.Attributes.Add(ProductConverterTests.Attribute("length", "200"));
            dto.Attributes.Add(ProductConverterTests.Attribute("width", "0"));
            return (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(dto);
        }

        private static T Option<T>(Transform root, string attribute) where T : PriceComponentBase
        {
            var option = new GameObject(attribute);
            option.SetActive(false);
            option.transform.SetParent(root);
            var component = option.AddComponent<T>();
            Scene.Wire(component, "nameAttribute", attribute);
            Scene.Wire(component, "nameText", option.AddComponent<TextMeshProUGUI>());
            return component;
        }

        [Fact]
        public void PriceTakesTheHighestCategoryCollectionsVariantPlusTheConfiguratorsOptions()
        {
            DataContainer.Collections["40"] = new CollectionEntry { productId = 40, name = "Budget", category = 1, fabricProductId = new[] { "12" } };
            DataContainer.Collections["41"] = new CollectionEntry { productId = 41, name = "Premium", category = 2, fabricProductId = new[] { "13" } };
            var project = new ProjectDto { Id = 78, Products = { new[] { 40, 41 }.Select(id => new ProductIdDto { ProductId = id }) } };
            SessionInfo.CurrentProject = new ProjectData(project);
            var sofa = Sofa(("price_category", "1", 40000), ("price_category", "2", 48000), ("armrest", "", 3000));
            sofa.parts.Add(new SofaEntry.SofaPart { partName = "back", fabricId = "13" });

            var configurator = Scene.Build<ConfiguratorTab>(("rootContent", typeof(Transform)));
            var root = (Transform)Scene.Field(configurator, "rootContent");
            var toggle = Option<ConfiguratorToggle>(root, "armrest");
            var uiToggle = toggle.gameObject.AddComponent<UIToggle>();
            foreach (var side in new[] { "_yesToggle", "_noToggle" })
            {
                var switcher = new GameObject(side).AddComponent<ToggleEnableSwitcher>();
                Scene.Wire(switcher, "ifEnable", new GameObject[0]);
                Scene.Wire(switcher, "ifDisable", new GameObject[0]);
                Scene.Wire(uiToggle, side, switcher);
            }

            Scene.Wire(toggle, "_toggle", uiToggle);
            toggle.gameObject.SetActive(true);
            configurator.SetInfo(sofa, project);
            var topInfo = Scene.Build<DescriptionTopInfo>(("_priceSofa", typeof(TextMeshProUGUI)));

            var price = topInfo.UpdateChangePrice(sofa, configurator.GetSumChangePrice());

            Assert.Equal(51000f, price);
            Assert.Equal("51 000", ((TextMeshProUGUI)Scene.Field(topInfo, "_priceSofa")).text);
            Assert.Equal("Да", configurator.GetPriceComponentsPairs()["armrest"].value);
        }

        [Fact]
        public void DropdownOfASofaWithFewerOptionsShowsNoStaleChoice()
        {
            SofaEntry SofaWithSizes(params string[] sizes)
            {
                var dto = ProductConverterTests.ServerSofa();
                dto.Attributes.Add(new ProductAttributeDto { Name = "size", Values = { sizes.Select(size => new ProductAttributeValueDto { Value = size }) } });
                return (SofaEntry)Converter.ToLegacyConverter.ConvertProductToEntry(dto);
            }

            Scene.ModelStorage();
            var dropdown = Option<ConfiguratorDropdown>(new GameObject("Configurator").transform, "size");
            Scene.Wire(dropdown, "dropdown", dropdown.gameObject.AddComponent<TMP_Dropdown>());
            dropdown.gameObject.SetActive(true);
            dropdown.SetSofa(SofaWithSizes("160x90", "200x90", "240x90"));
            ((TMP_Dropdown)Scene.Field(dropdown, "dropdown")).value = 2;
            Assert.Equal("240x90", dropdown.GetValueTextString());

            dropdown.SetSofa(SofaWithSizes("160x90", "200x90"));

            Assert.Equal("", dropdown.GetValueTextString());
        }

        [Fact]
        public void FabricWindowHidesBeforeAnyCollectionIsShown()
        {
            var window = Scene.Build<UIFullItemWindow>();

            window.HideWindow();

            Assert.False(window.gameObject.activeSelf);
        }

        [Fact]
        public void CatalogueWithoutAScrollbarExpandsItsContainer()
        {
            var window = Scene.Build<UIFabricWindow>(("_scrollView", typeof(RectTransform)));
            Scene.Wire(window, "_containerSizes", new Vector2(0, 300));

            window.ExpandContainer(false);
            window.ExpandContainer(true);

            Assert.True(FrameLoop.Run(() => ((RectTransform)Scene.Field(window, "_scrollView")).offsetMin.y == 300, System.TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AttributeTemplateIsFilledAndHiddenWhenItsValueIsZero()
        {
            var root = new GameObject("Lines").transform;
            var size = Option<TextLineDescriptionPattern>(root, "size");
            var empty = Option<TextLineDescriptionPattern>(root, "empty");
            foreach (var (line, pattern) in new[] { (size, "[#length#] см"), (empty, "[#width#] см") })
            {
                Scene.Wire(line, "valueText", line.gameObject.AddComponent<TextMeshProUGUI>());
                Scene.Wire(line, "patternLine", pattern);
                Scene.Wire(line, "nameString", "Размер");
            }

            var connector = Option<TextLineDescriptionConnector>(root, "length");
            Scene.Wire(connector, "valueText", connector.gameObject.AddComponent<TextMeshProUGUI>());

            var sofa = Sofa();
            size.SetSofa(sofa);
            empty.SetSofa(sofa);
            connector.SetSofa(sofa);

            Assert.Equal(("200 см", true), (size.GetValueTextString(), size.gameObject.activeSelf));
            Assert.False(empty.gameObject.activeSelf);
            Assert.Equal(("length", "200"), (((TextMeshProUGUI)Scene.Field(connector, "nameText")).text, connector.GetValueTextString()));
        }

        [Fact]
        public async Task LocalFabricIsCreatedFromAnImageAndItsRapport()
        {
            var image = Path.Combine(TestEnvironment.DataRoot, "local", "linen.png");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            var texture = new Texture2D(4, 2);
            texture.SetPixels(Enumerable.Repeat(Color.green, 8).ToArray());
            File.WriteAllBytes(image, texture.EncodeToPNG());
            var window = Scene.Build<WindowAddLocalFabric>(("_rapportWidth", typeof(TMP_InputField)), ("_rapportHeight", typeof(TMP_InputField)),
                ("_textSelectFile", typeof(Text)), ("_buttonCreateNewLocalFabric", typeof(Button)), ("_contentFabricInProcess", typeof(Transform)));
            WindowAddLocalFabric.Config config = null;
            window.OnSelectConfig = selected => config = selected;

            FileBrowser.NextPath = image;
            window.OnPressSelectLocalFile();
            ((TMP_InputField)Scene.Field(window, "_rapportWidth")).text = "12.5";
            Assert.False(((Button)Scene.Field(window, "_buttonCreateNewLocalFabric")).interactable);
            ((TMP_InputField)Scene.Field(window, "_rapportHeight")).text = "16";
            Assert.True(((Button)Scene.Field(window, "_buttonCreateNewLocalFabric")).interactable);
            window.OnPressCreateLocalFabrics();
            var fabric = await CreateLocalFabricsTool.CreateLocalFabric(config.Rapport, config.PathToImage, window.SetTextProgress);

            Assert.True(fabric.IsLocalFabric);
            Assert.Equal(("linen", new Vector3(12.5f, 16, 0)), (fabric.name, fabric.textureApplyingSize));
            Assert.Equal(Color.green, fabric.texturesStorage[ImageQuality.FullSize].Texture.GetPixel(1, 1));
        }

        [Fact]
        public async Task FavouritesAndWatchedItemsAreKeptOnDisk()
        {
            SessionInfo.CurrentProject = new ProjectData(new ProjectDto { Id = 79 });
            var sofa = Sofa();
            DataContainer.Sofas[sofa.id] = sofa;
            var blue = new FabricEntry { productId = 12, name = "Velvet Blue" };
            var red = new FabricEntry { productId = 14, name = "Velvet Red" };
            DataContainer.Fabrics["12"] = blue;
            DataContainer.Fabrics["14"] = red;
            var collection = new CollectionEntry { productId = 30, name = "Velvet", fabricProductId = new[] { "12", "14" } };
            var updates = 0;
            void Count() => updates++;
            SessionInfo.onFavoriteListUpdate += Count;

            SessionInfo.AddFavoriteCollection(collection);
            SessionInfo.RemoveFavoriteFabric(red);
            SessionInfo.AddFavoriteSofa(sofa);
            SessionInfo.AddWatchedFabric(red);
            SessionInfo.AddWatchedSofa(sofa);
            SessionInfo.onFavoriteListUpdate -= Count;
            ClearDataTools.ClearFavoritesInMemory();
            await SessionInfo.LoadSavedDataFromDiscAsync();

            Assert.Equal(3, updates);
            Assert.Equal(new[] { "12" }, SessionInfo.FavoriteFabrics.GetProductsByProject(79));
            Assert.Same(sofa, SessionInfo.FavoriteSofas[sofa.id]);
            Assert.True(SessionInfo.WatchedFabrics.ContainsProductId(79, "14"));
            Assert.True(SessionInfo.WatchedSofas.ContainsProductId(79, sofa.id));
        }
    }
}
