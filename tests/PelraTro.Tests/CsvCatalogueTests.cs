/*
 * Tests the semicolon-separated catalogue parser. ParserHandler.Parsing splits text into records,
 * and CSVParserNew.ParseAsNomenclature turns them into collections, fabrics and manufacturers
 * keyed by name, offer id and maker. Row and Fabric build the 39-column rows and are reused by the
 * import tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CsvParsing;
using UnityEngine;
using Xunit;

namespace PelraTro.Tests
{
    public class CsvCatalogueTests
    {
        internal static string Row(Dictionary<int, string> cells)
        {
            var line = new StringBuilder();
            for (var i = 0; i < 39; i++)
            {
                // Each of the 39 cells is followed by ';', so a row always ends with a trailing
                // delimiter; missing indexes become empty cells.
                line.Append(cells.TryGetValue(i, out var cell) ? cell : "").Append(';');
            }

            return line.ToString();
        }

        /// <summary>
        /// Per the assertions below, column 0 is the name, 1 the description, 3 the offer id, 6 the
        /// colours, 7 the collection, 12 the fabric type, 14 and 15 the texture size, 30 the makers
        /// and 21 their address.
        /// </summary>
        internal static Dictionary<int, string> Fabric(string id, string name, string collection, string type, string blesk) => new Dictionary<int, string>
        {
            [0] = name, [1] = name + " описание", [3] = id, [4] = "мягкость", [6] = "синий,белый", [7] = collection,
            [12] = type, [14] = "32", [15] = "16", [17] = "чистка", [18] = "1", [19] = "1", [20] = "3",
            [21] = "Турция", [27] = "1", [30] = "Фабрика А, Фабрика Б", [36] = blesk, [37] = "Новинка", [38] = "Seltevel",
        };

        [Fact]
        public void CatalogueRowsBecomeCollectionsFabricsAndManufacturers()
        {
            var header = Row(Enumerable.Range(0, 39).ToDictionary(i => i, i => "col" + i));
            var csv = string.Join("\n", header,
                Row(Fabric("F-1", "Velvet Blue", "Velvet", "Велюр", "3")),
                Row(Fabric("F-2", "Velvet Red", "Velvet", "Велюр", "")),
                Row(Fabric("F-3", "Linen Grey", "Linen", "Искусственная замша", "0")));

            var result = CSVParserNew.ParseAsNomenclature(new ParserHandler().Parsing(csv));

            Assert.Equal(new[] { "Linen", "Velvet" }, result.Collections.Keys.OrderBy(k => k));
            var velvet = result.Collections["Velvet"];
            // Velvet lists only F-1. F-2, the third line counting the header, has an empty blesk
            // column, so it is left out and reported in errorLines with lineFabric 3.
            Assert.Equal(new[] { "F-1" }, velvet.fabricIds);
            Assert.Equal(("Seltevel", "Новинка"), (velvet.brand, velvet.caption));
            var blue = result.Fabrics["F-1"];
            Assert.Equal(new[] { UIColors.синий, UIColors.белый }, blue.colors);
            Assert.Equal(new[] { FabricDetail.мягкость }, blue.detailsList);
            Assert.Equal(new[] { FabricCare.чистка }, blue.careList);
            Assert.Equal(new[] { FabricTag.Hit, FabricTag.EasyClean }, blue.tags);
            Assert.Equal((FabricType.Велюр, 3, 1f, new Vector3(32, 16, 0)), (blue.type, blue.storeMinimumOrder, blue.textureApplyingGlossiness, blue.textureApplyingSize));
            Assert.Equal(new[] { "Фабрика А", "Фабрика Б" }, blue.manufacturerIds);
            Assert.Equal(FabricType.Искусственная_замша, result.Fabrics["F-3"].type);
            Assert.Equal("Турция", result.Manufacturers["Фабрика Б"].address);

            var error = Assert.Single(CSVParserNew.errorLines);
            Assert.Equal(3, error.lineFabric);
        }

        [Fact]
        public void RowsWithoutTrailingDelimiterAndRecordsOverSeveralLinesKeepTheirCells()
        {
            // TrimEnd strips every trailing ';', so neither the header nor the rows end with a
            // delimiter.
            var header = Row(Enumerable.Range(0, 39).ToDictionary(i => i, i => "col" + i)).TrimEnd(';');
            var split = Fabric("F-2", "Linen Grey", "Linen", "Велюр", "0");
            // This description spans three physical lines; the expected text shows the line breaks
            // removed and the spaces before them kept.
            split[1] = "первая строка \nвторая строка \nтретья строка";
            var csv = string.Join("\n", header, Row(Fabric("F-1", "Velvet Blue", "Velvet", "Велюр", "3")).TrimEnd(';'), Row(split).TrimEnd(';'));

            var result = CSVParserNew.ParseAsNomenclature(new ParserHandler().Parsing(csv));

            Assert.Equal(new[] { "F-1", "F-2" }, result.Fabrics.Keys.OrderBy(k => k));
            Assert.Equal("Seltevel", result.Collections["Velvet"].brand);
            Assert.Equal("первая строка вторая строка третья строка", result.Fabrics["F-2"].description);
            // A lone header line without a trailing delimiter still parses to exactly one record.
            Assert.Single(new ParserHandler().Parsing(header));
        }
    }
}
