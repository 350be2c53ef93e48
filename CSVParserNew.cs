/*
 * Turns CSV rows that are already split into cells into fabric, collection and manufacturer
 * records keyed by id inside a CSVResultData. ParseAsNomenclature skips the header row. For every
 * other row it builds the manufacturers from the department cell, the fabric from its own columns
 * and the collection, then links the fabric and the manufacturers into that collection. Cells are
 * read by enum-indexed column through LineGet, which gives an empty string for a missing column. A
 * row that throws is left out and recorded in the static errorLines list, which each parse clears
 * first, while ParseAsPrices separately reads raw price lines into CsvFabricPrice records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Parser;
using System.Linq;

public static class CSVParserNew
{
    const char divider = ';';

    /// <summary>
    /// One rejected row: lineFabric is the row's position counted with the header as row 1, and
    /// error is the exception message.
    /// </summary>
    public class ErrorLines
    {
        public int lineFabric;
        public string error;
    }

    /// <summary>
    /// Shared across calls and cleared when ParseAsNomenclature starts, so it only holds the
    /// rejections from the latest parse.
    /// </summary>
    public static List<ErrorLines> errorLines = new List<ErrorLines>();

    /// <summary>
    /// Any exception while building a row, such as an unknown fabric type or a minimum-order or
    /// gloss cell that is not an integer, drops that row and records it in errorLines instead of
    /// ending the parse.
    /// </summary>
    public static CSVResultData ParseAsNomenclature(List<string[]> file)
    {
        var resultData = new CSVResultData();
        errorLines.Clear();
        for (var index = 1; index < file.Count; index++)
        {
            var fabricStrings = file[index];
            // Created before the try so the catch block has an entry to log; if
            // ParsingFabricFields throws, the message shows this freshly constructed entry, not
            // data from the failing row.
            FabricEntry fabricEntry = new FabricEntry();
            try
            {
                var manufacturers = ParsingManufacturerFields(fabricStrings);
                fabricEntry = ParsingFabricFields(fabricStrings);
                fabricEntry.manufacturerIds =
                    manufacturers.Select(x => x.id).ToArray();
                var collection = ParsingCollectionEntry(fabricStrings);
                // The first row seen for a collection id creates and stores its entry; later rows
                // with the same id reuse that stored instance, so its brand and caption come from
                // the first row.
                if (resultData.Collections.ContainsKey(collection.OfferId))
                {
                    collection = resultData.Collections[collection.OfferId];
                }
                else
                {
                    resultData.Collections[collection.OfferId] = collection;
                }

                // The id array is copied into a list and rebuilt because arrays cannot grow. A
                // fabric id that repeats in the file is appended again here, while Fabrics below
                // keeps only the last entry for it.
                var fabricIds = new List<string>(collection.fabricIds);
                fabricIds.Add(fabricEntry.OfferId);
                collection.fabricIds = fabricIds.ToArray();
                // Union merges the row's manufacturer ids into the collection's list without
                // duplicates, and a null list starts as empty; e.g. existing [A] plus row ids [A,
                // B] gives [A, B].
                collection.manufacturerId = (collection.manufacturerId ?? new string[0]).Union(manufacturers.Select(x => x.id.Trim())).ToArray();
                foreach (var manufacturerEntry in manufacturers)
                {
                    // Keyed by trimmed department name, so a manufacturer named in several rows
                    // ends up holding the last row's entry, including its address.
                    resultData.Manufacturers[manufacturerEntry.id] = manufacturerEntry;
                }

                resultData.Fabrics[fabricEntry.OfferId] = fabricEntry;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Can't serialize fabric: " + fabricEntry?.OfferId + " - " + fabricEntry?.name);
                // index + 1 turns the zero-based list position into a row number where the header
                // is row 1.
                errorLines.Add(new ErrorLines{lineFabric = index + 1, error = ex.Message});
            }
        }

        return resultData;
    }

    /// <summary>
    /// Splits a comma-separated cell and parses each non-empty part by member name or numeric
    /// value, matching case exactly. A failing part is logged and skipped rather than rejecting the
    /// row; e.g. "A,,X" where only A is a member gives [A] and one warning.
    /// </summary>
    static TEnum[] ParseEnums<TEnum>(string strings)
    {
        var list = new List<TEnum>();
        foreach (var s in strings.Split(','))
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                {
                    list.Add((TEnum) Enum.Parse(typeof(TEnum), s));
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Can't serialize detail property: {e}");
            }
        }

        return list.ToArray();
    }
    /// <summary>
    /// An empty cell or an unrecognised name gives default(TEnum), the zero value; only the
    /// unrecognised case logs a warning.
    /// </summary>
    static TEnum ParseEnum<TEnum>(string line) where TEnum : Enum
    {
        if (!string.IsNullOrEmpty(line))
        {
            try
            {
                return (TEnum) Enum.Parse(typeof(TEnum), line);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Can't serialize product type property: {e}");
                return default(TEnum);
            }
        }

        return default(TEnum);
    }

    /// <summary>
    /// This overload and the next only differ in which column enum they accept; both defer to
    /// LineGetEnum.
    /// </summary>
    static string LineGet(this string[] strings, IndexCSVCollection indexCsvCollection)
    {
        return LineGetEnum(strings, indexCsvCollection);
    }
    static string LineGet(this string[] strings, IndexCsvPrice indexCsvPrice)
    {
        return LineGetEnum(strings, indexCsvPrice);
    }

    /// <summary>
    /// The enum member's underlying integer is the column index. A null row or an index past the
    /// end gives an empty string, so short rows read as blank cells instead of throwing.
    /// </summary>
    static string LineGetEnum<TEnum>(string[] strings, TEnum indexCsvCollection) where TEnum : Enum
    {
        var index = Convert.ToInt32(indexCsvCollection);
        if (strings != null && index < strings.Length)
            return strings[index];
        return "";
    }

    /// <summary>
    /// An empty cell gives a one-element array holding an empty string, not an empty array.
    /// </summary>
    static string[] ParseLines(string lineData)
    {
        return lineData.Split(',');
    }

    /// <summary>
    /// Builds a new collection from the row; ParseAsNomenclature replaces it with the stored one
    /// when its OfferId was already seen.
    /// </summary>
    static CollectionEntry ParsingCollectionEntry(string[] fabricStrings)
    {
        var newCollection = new CollectionEntry
        {
            OfferId = fabricStrings.LineGet(IndexCSVCollection.Collection_Id),
            name = fabricStrings.LineGet(IndexCSVCollection.Collection_Id)
        };
        newCollection.description = newCollection.name;
        newCollection.brand = fabricStrings.LineGet(IndexCSVCollection.Brand);
        newCollection.caption = fabricStrings.LineGet(IndexCSVCollection.Caption);
        return newCollection;
    }

    /// <summary>
    /// One manufacturer per comma-separated, trimmed name in the Otdel cell, each taking the row's
    /// manufacturer-country cell as its address. For example "A, B" yields ids A and B, and an
    /// empty cell still yields one manufacturer with an empty id.
    /// </summary>
    static List<ManufacturerEntry> ParsingManufacturerFields(string[] fabricStrings)
    {
        List<ManufacturerEntry> entries = new List<ManufacturerEntry>();
        var depString = fabricStrings.LineGet(IndexCSVCollection.Otdel);
        foreach (var departName in depString.Split(','))
        {
            var manufacturer = new ManufacturerEntry
            {
                id = departName.Trim(),
                name = departName.Trim(), 
                address = fabricStrings.LineGet(IndexCSVCollection.ManufacturerCountry), 
                email = "",
            };
            entries.Add(manufacturer);
        }

        return entries;
    }

    /// <summary>
    /// Exceptions thrown here reject the whole row: a type cell that does not parse, or a
    /// minimum-order or gloss cell that is not an integer. Only the texture size has its own catch.
    /// </summary>
    static FabricEntry ParsingFabricFields(string[] fabricStrings)
    {
        var fabricEntry = new FabricEntry();
        fabricEntry.name = fabricStrings.LineGet(IndexCSVCollection.Name);
        fabricEntry.description = fabricStrings.LineGet(IndexCSVCollection.NameRu); // Описание
        fabricEntry.OfferId = fabricStrings.LineGet(IndexCSVCollection.ID);
        fabricEntry.detailsList = ParseEnums<FabricDetail>(fabricStrings.LineGet(IndexCSVCollection.Details)); // Детали Проектирования
        fabricEntry.storeUnits = fabricStrings.LineGet(IndexCSVCollection.Units); // Отпускная Единица
        fabricEntry.colors = ParseEnums<UIColors>(fabricStrings.LineGet(IndexCSVCollection.Color));
        fabricEntry.fabricRollWidth = fabricStrings.LineGet(IndexCSVCollection.Width); // Ширина Ткани, см
        // As with ParseLines, an empty composition cell yields one empty string.
        fabricEntry.materialsList = fabricStrings.LineGet(IndexCSVCollection.SostavTkani).Split(',');
        fabricEntry.materialDensity = fabricStrings.LineGet(IndexCSVCollection.TextileDensity); // Плотность
        fabricEntry.materialAbrasionResistance = fabricStrings.LineGet(IndexCSVCollection.ResistanceToAbrasion); // Прочность на истирание
        fabricEntry.brand = fabricStrings.LineGet(IndexCSVCollection.Brand);
        // Spaces become underscores and matching ignores case, so "light weight" would match a
        // member named Light_Weight; an empty cell fails and throws.
        var typeStr = fabricStrings.LineGet(IndexCSVCollection.TextileType_ID).Replace(' ', '_');
        if (Enum.TryParse<FabricType>(typeStr, true, out FabricType value))
        {
            fabricEntry.type = value;
        }
        else
        {
            throw new Exception("Не получилось определить тип ткани " + typeStr);
        }

        fabricEntry.rapportSizeDescription = fabricStrings.LineGet(IndexCSVCollection.RapportSize); // Размер Раппорта
        fabricEntry.designTypeName = fabricStrings.LineGet(IndexCSVCollection.DesignType_ID); // Конфигурация Рисунка на ткани
        fabricEntry.careList = ParseEnums<FabricCare>(fabricStrings.LineGet(IndexCSVCollection.TextileCare)); // Текстильный Уход
        // Only the exact text "1" marks the fabric as available; "true" or " 1" do not.
        fabricEntry.storeAvailable = fabricStrings.LineGet(IndexCSVCollection.Available).Equals("1");
        fabricEntry.tags = AddTags(fabricStrings);
        // int.Parse throws on an empty or non-numeric cell, which rejects the row.
        fabricEntry.storeMinimumOrder = int.Parse(fabricStrings.LineGet(IndexCSVCollection.OrderMinQuantity)); // Минимальный Заказ
        fabricEntry.producingCountry = fabricStrings.LineGet(IndexCSVCollection.ManufacturerCountry); // Страна Производителя
        fabricEntry.materialDirection = fabricStrings.LineGet(IndexCSVCollection.TextileDirection); // Текстильное Направление
        // The integer gloss is divided by the float 3, which keeps the fraction; e.g. 3 gives 1.0
        // and 2 gives about 0.667.
        fabricEntry.textureApplyingGlossiness = int.Parse(fabricStrings.LineGet(IndexCSVCollection.Blesk)) / 3f; // Блеск
        fabricEntry.companionFabricIds = ParseLines(fabricStrings.LineGet(IndexCSVCollection.Companions)); // Компаньоны
        fabricEntry.similarFabricIds = ParseLines(fabricStrings.LineGet(IndexCSVCollection.Similars)); // Похожие
        fabricEntry.productType = ParseEnum<ProductType>(fabricStrings.LineGet(IndexCSVCollection.TipTovara)); // ТипТовара
        // If either dimension fails to parse, only a warning is logged and textureApplyingSize
        // keeps its prior value; float.Parse reads the decimal separator of the current culture.
        try
        {
            fabricEntry.textureApplyingSize = new Vector3(
                float.Parse(fabricStrings.LineGet(IndexCSVCollection.Width_Photo)),
                float.Parse(fabricStrings.LineGet(IndexCSVCollection.Height_Photo)), 0);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Can't serialize textureApplyingSize property: {e}");
        }

        return fabricEntry;
    }

    /// <summary>
    /// Each flag column adds its tag only when the cell is exactly "1", and tags are added in the
    /// order Hit, Sale, New, EasyClean.
    /// </summary>
    static FabricTag[] AddTags(string[] fabricStrings)
    {
        var tags = new List<FabricTag>();
        if (fabricStrings.LineGet(IndexCSVCollection.Hit).Equals("1"))
            tags.Add(FabricTag.Hit);
        if (fabricStrings.LineGet(IndexCSVCollection.Sale).Equals("1"))
            tags.Add(FabricTag.Sale);
        if (fabricStrings.LineGet(IndexCSVCollection.New).Equals("1"))
            tags.Add(FabricTag.New);
        if (fabricStrings.LineGet(IndexCSVCollection.Easyclean).Equals("1"))
            tags.Add(FabricTag.EasyClean);

        return tags.ToArray();
    }

    static CsvFabricPrice[] ParseAsPrices(string[] file)
    {
        var list = new List<CsvFabricPrice>();
        for (var i = 1; i < file.GetLength(0); i++)
        {
            try
            {
                var newPrice = new CsvFabricPrice();
                var parts = file[i].Split(';');
                newPrice.name = parts.LineGet(IndexCsvPrice.Name);
                newPrice.offerId = parts.LineGet(IndexCsvPrice.OfferId);
                newPrice.storeAvailable = parts.LineGet(IndexCsvPrice.StoreAvailable) == "есть";
                newPrice.storePrice = parts.LineGet(IndexCsvPrice.StorePrice);
                list.Add(newPrice);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        return list.ToArray();
    }
}

/// <summary>
/// Holds what ParseAsNomenclature returns: Collections and Fabrics keyed by OfferId, Manufacturers
/// keyed by trimmed department name. ParseAsNomenclature leaves FabricPrice unset.
/// </summary>
public class CSVResultData
{
    public Common.Parser.CsvFabricPrice[] FabricPrice;
    public Dictionary<string, CollectionEntry> Collections = new Dictionary<string, CollectionEntry>();
    public Dictionary<string, ManufacturerEntry> Manufacturers = new Dictionary<string, ManufacturerEntry>();
    public Dictionary<string, FabricEntry> Fabrics = new Dictionary<string, FabricEntry>();
}
