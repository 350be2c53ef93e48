/*
 * Checks the sofa filter window and the fabric filter helpers. The sofa test builds
 * UIFilterSofaWindow with dropdowns made by Dropdown and shows it for a project holding sofas 501
 * and 502. It then checks the offered options and what FilterItems returns for a selection. The
 * fabric test calls the static SessionInfo comparison and de-duplication methods directly.
 */
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using Session;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PelraTro.Tests
{
    public class FilterTests
    {
        private static MultyDropdownText Dropdown(string name)
        {
            var dropdown = new GameObject(name);
            // Each filter field pairs a MultyDropdown with a Text on one object.
            return new MultyDropdownText { Dropdown = dropdown.AddComponent<MultyDropdown>(), Text = dropdown.AddComponent<Text>() };
        }

        [Fact]
        public void SofaFilterOffersTheProjectsSofaValuesAndReturnsTheChosenOnes()
        {
            DataContainer.Manufacturers["Фабрика А"] = new ManufacturerEntry { id = "Фабрика А", name = "Фабрика А" };
            // The backslash in the style string separates two styles.
            DataContainer.Sofas["501"] = new SofaEntry { productId = 501, name = "Оскар", manufacturerId = "Фабрика А", typeOfFurniture = "Диван", furniture_style = "Классика\\Лофт" };
            DataContainer.Sofas["502"] = new SofaEntry { productId = 502, name = "Берлин", manufacturerId = "Фабрика Б", typeOfFurniture = "Кресло", furniture_style = "Модерн" };
            DataContainer.Sofas["503"] = new SofaEntry { productId = 503, name = "Чужой", manufacturerId = "Фабрика В", furniture_style = "Барокко" };
            SessionInfo.CurrentProject = new ProjectData(new ProjectDto { Id = 80, Products = { new ProductIdDto { ProductId = 501 }, new ProductIdDto { ProductId = 502 } } });
            var menu = new GameObject("MenuManager");
            menu.SetActive(false);
            var window = Scene.Build<UIFilterSofaWindow>(("_animator", typeof(Animator)), ("_clearFilterButton", typeof(Button)));
            foreach (var field in new[] { "_makerDropdown", "_typeDropdown", "_furnitureGroup", "_furnitureForm", "_transformationType", "_furnitureStyle" })
            {
                Scene.Wire(window, field, Dropdown(field));
            }

            // The MenuManager is added to an inactive object, so Unity doesn't run its Awake.
            window.Init(menu.AddComponent<MenuManager>());
            window.ShowWindow();
            var style = ((MultyDropdownText)Scene.Field(window, "_furnitureStyle")).Dropdown;
            var maker = ((MultyDropdownText)Scene.Field(window, "_makerDropdown")).Dropdown;
            // Options come only from the project's sofas 501 and 502, so 503's maker and Барокко
            // are absent. Styles appear lower-cased: классика and лофт from 501, модерн from 502.
            Assert.Equal(new[] { "классика", "лофт", "модерн" }, style.options.Select(o => o.text));
            Assert.Equal(new[] { "Фабрика А", "Фабрика Б" }, maker.options.Select(o => o.text));

            // Selecting index 1 picks лофт in the option order above; the maker dropdown has no
            // selection, so its filter field is null.
            style.values.Add(1);
            var filter = window.FilterItems();

            Assert.Equal(new[] { "лофт" }, filter.furniture_style);
            Assert.Null(filter.maker);
        }

        [Fact]
        public void FabricFilterKeepsOneFabricOfANameAndMatchesDepartmentsDesignsTypesAndColours()
        {
            DataContainer.Manufacturers["Фабрика А"] = new ManufacturerEntry { id = "Фабрика А", name = "Фабрика А" };
            var blue = new FabricEntry { productId = 601, name = "Velvet Blue", manufacturerIds = new[] { "Фабрика А" }, designTypeName = "Однотонный", type = FabricType.Искусственная_замша, colors = new[] { UIColors.синий } };
            var copy = new FabricEntry { productId = 602, name = "Velvet Blue" };
            var red = new FabricEntry { productId = 603, name = "Velvet Red", manufacturerIds = new[] { "Фабрика Б" }, designTypeName = "Полоска", type = FabricType.Велюр, colors = new[] { UIColors.красный } };

            // The copy shares blue's name and is dropped, leaving the first fabric of each name.
            Assert.Equal(new[] { blue, red }, SessionInfo.FilteringItems(new[] { blue, copy, red }));
            var fabrics = new[] { blue, red }.ToList();
            Assert.True(SessionInfo.CompareDepartments(new[] { "Фабрика А" }.ToList(), fabrics));
            Assert.False(SessionInfo.CompareDepartments(new[] { "Фабрика В" }.ToList(), fabrics));
            Assert.True(SessionInfo.CompareDesignType(new[] { "Полоска" }.ToList(), fabrics));
            // The filter text has a space where the enum name has an underscore, yet it matches.
            Assert.True(SessionInfo.CompareFilterTypes(new[] { "Искусственная замша" }.ToList(), fabrics));
            // No fabric lists white, so the colour check is false.
            Assert.False(SessionInfo.CompareFilterColors(new[] { UIColors.белый }.ToList(), fabrics));
        }
    }
}
