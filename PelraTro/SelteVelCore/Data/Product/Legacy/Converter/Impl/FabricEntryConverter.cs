/*
 * Converts between a product DTO and a fabric entry in both directions, with many attributes and a
 * JSON texture configuration. Reading copies plain fields, using the base product when the name or
 * description is empty. It then applies attributes and texture configuration from the base product
 * and then from the product itself. Writing clones the DTO kept on the entry and overwrites its
 * fields. It builds each fabric attribute plus a hand-written texture_config JSON string and
 * merges them into the existing attributes by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;
using Ru.Seltevel.Data.V2;

using UnityEngine;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class FabricEntryConverter : AbstractProductEntryConverter<FabricEntry>
    {
        public override FabricEntry ConvertProductToEntry(ProductDto productDto)
        {
            var entry = new FabricEntry()
            {
                UpdatedAt = productDto.UpdatedAt,
                CreatedAt = productDto.CreatedAt
            };
            var baseProduct = productDto.BaseProduct;

            try
            {
  
                entry.productId = productDto.ProductId;
                entry.description = productDto.Description;

                if (string.IsNullOrEmpty(entry.description))
                {
                    entry.description = baseProduct?.Description;
                }

                entry.OfferId = productDto.OfferId;
                entry.BaseOfferId = productDto.BaseProduct?.OfferId;
                entry.name = productDto.Name;

                if (string.IsNullOrEmpty(entry.name))
                {
                    entry.name = baseProduct?.Name;
                }

                // The disabled flag comes from the base product whenever one exists; the product's
                // own flag is used only without a base product.
                if (productDto.BaseProduct != null)
                {
                    entry.Disabled = productDto.BaseProduct.Disabled;
                }
                else
                {
                    entry.Disabled = productDto.Disabled;
                }
            }
            catch (Exception exception)
            {
                // A failure here is logged, but attribute reading still runs because SetValues and
                // the ProductEntry assignment sit outside this try block.
                UnityEngine.Debug.LogException(exception);
            }

            // Base product first, then the product itself; each GetValue receives the current
            // field value, so the second pass starts from what the first left.
            SetValues(entry, productDto.BaseProduct);
            SetValues(entry, productDto);
            entry.ProductEntry = new ProductEntry {productDto = productDto};
            return entry;
        }

        private void SetValues(FabricEntry value, ProductDto productDto)
        {
            if (productDto == null)
            {
                return;
            }
            var attributeMap = new ProductAttributeMap<FabricEntryDescription>(productDto.Attributes);
            
            try
            {
                // All these reads share one try block, so a throw from any GetValue skips every
                // field after it for this pass while the fields already read keep their new
                // values.
                value.productType = attributeMap.GetValue(description.product_type, value.productType);
                value.type = attributeMap.GetValue(description.fabric_type, value.type);
                value.manufacturerIds = attributeMap.GetValue(description.manufacturer_ids, value.manufacturerIds);
                value.similarFabricIds = attributeMap.GetValue(description.similar_fabric_ids, value.similarFabricIds);
                value.companionFabricIds = attributeMap.GetValue(description.companion_fabric_ids, value.companionFabricIds);
                value.showInCatalog = attributeMap.GetValue(description.show_in_catalog, value.showInCatalog);
                value.producingCountry = attributeMap.GetValue(description.producing_country, value.producingCountry);
                value.designTypeName = attributeMap.GetValue(description.design_type_name, value.designTypeName);
                value.rapportSizeDescription = attributeMap.GetValue(description.rapport_size_description, value.rapportSizeDescription);
                value.fabricRollWidth = attributeMap.GetValue(description.fabric_roll_width, value.fabricRollWidth);
                value.materialAbrasionResistance = attributeMap.GetValue(description.material_abrasion_resistance, value.materialAbrasionResistance);
                value.materialDensity = attributeMap.GetValue(description.material_density, value.materialDensity);
                value.materialDirection = attributeMap.GetValue(description.material_direction, value.materialDirection);
                value.materialsList = attributeMap.GetValue(description.materials_list, value.materialsList);
                value.careList = attributeMap.GetValue(description.care_list, value.careList);
                value.detailsList = attributeMap.GetValue(description.details_list, value.detailsList);
                value.storeUnits = attributeMap.GetValue(description.store_units, value.storeUnits);
                value.storePrice = attributeMap.GetValue(description.store_price, value.storePrice);
                value.storeMinimumOrder = attributeMap.GetValue(description.store_minimum_order, value.storeMinimumOrder);
                value.storeAvailable = attributeMap.GetValue(description.store_available, value.storeAvailable);
                value.tags = attributeMap.GetValue(description.tags, value.tags);
                value.colors = attributeMap.GetValue(description.colors, value.colors);
                value.artisticDescription = attributeMap.GetValue(description.artistic_description, value.artisticDescription);
                value.brand = attributeMap.GetValue(description.brand, value.brand);
                try
                {
                    // Texture storage is read on both passes, with the current storages as the
                    // second argument. Storages are keyed by Quality, so two with the same quality
                    // make ToDictionary throw.
                    value.texturesStorage = attributeMap.GetValue(description.texture_storage, _textureStorageConverter.ConvertAttributeToValue,
                        value.texturesStorage.Values.ToArray()).ToDictionary(it => it.Quality);
                }
                catch(Exception e)
                {
                    // The error is logged here and rethrown, so the outer catch logs it a second
                    // time with the product id.
                    DebugCustom.LogException(e);
                    throw;
                }
            }
            catch (Exception exception)
            {
                // The logged message is prefixed with the product id so the failure can be traced
                // to a product.
                var product = productDto.ProductId;
                DebugCustom.LogException(new Exception($"{product} - {exception.Message}"));
            }

            // Texture configuration has its own try block, so it is still read when the attribute
            // block above failed.
            try
            {
                // texture_config holds a JSON string; a null result leaves the three texture
                // settings as they were.
                var textureConfig = attributeMap.GetValue(description.texture_config);
                if (textureConfig != null)
                {
                    // Malformed JSON throws here and is logged below, leaving the earlier texture
                    // fields of this pass untouched.
                    var textureConfigDto = FabricTextureConfigDto.Parser.ParseJson(textureConfig);
                    value.textureApplyingGlossiness = textureConfigDto.Glossiness;
                    value.textureApplyingSize = ProductConverterUtils.ToVector3(textureConfigDto.Size);
                    value.textureApplyingAsSteady = textureConfigDto.AsSteady;
                }
            }
            catch (Exception exception)
            {
                var product = productDto.ProductId;
                DebugCustom.LogException(new Exception($"{product} - {exception.Message}"));
            }
        }

        public override ProductDto ConvertEntryToProduct(FabricEntry entry)
        {
            // Cloning leaves the DTO stored on the entry unchanged and keeps fields not mapped
            // here; an entry without one starts from an empty DTO.
            var productDto = entry.ProductEntry?.productDto?.Clone() ?? new ProductDto();

            productDto.Name = entry.name;
            productDto.OfferId = entry.OfferId;
            // Description is written even when empty, and Disabled is never written, so the clone
            // keeps its previous flag.
            productDto.Description = entry.description;
            productDto.ProductId = entry.productId;

            // CategoryId comes from the base converter; zero leaves the DTO's category unchanged.
            if (CategoryId != 0)
            {
                productDto.CategoryId = CategoryId;
            }

            var attributesBuilder = new ProductAttributeBuilder<FabricEntryDescription>();

            attributesBuilder.SetValue(description.product_type, entry.productType);
            attributesBuilder.SetValue(description.fabric_type, entry.type);
            // List fields are copied into arrays for the string array attribute overloads.
            attributesBuilder.SetValue(description.manufacturer_ids, entry.manufacturerIds.ToArray());
            attributesBuilder.SetValue(description.similar_fabric_ids, entry.similarFabricIds.ToArray());
            attributesBuilder.SetValue(description.companion_fabric_ids, entry.companionFabricIds.ToArray());
            attributesBuilder.SetValue(description.show_in_catalog, entry.showInCatalog);
            attributesBuilder.SetValue(description.producing_country, entry.producingCountry);
            attributesBuilder.SetValue(description.design_type_name, entry.designTypeName);
            attributesBuilder.SetValue(description.rapport_size_description, entry.rapportSizeDescription);
            attributesBuilder.SetValue(description.fabric_roll_width, entry.fabricRollWidth);
            attributesBuilder.SetValue(description.material_abrasion_resistance, entry.materialAbrasionResistance);
            attributesBuilder.SetValue(description.material_density, entry.materialDensity);
            attributesBuilder.SetValue(description.material_direction, entry.materialDirection);
            attributesBuilder.SetValue(description.materials_list, entry.materialsList.ToArray());
            attributesBuilder.SetValue(description.care_list, entry.careList.ToArray());
            attributesBuilder.SetValue(description.details_list, entry.detailsList.ToArray());
            attributesBuilder.SetValue(description.store_units, entry.storeUnits);
            attributesBuilder.SetValue(description.store_price, entry.storePrice);
            attributesBuilder.SetValue(description.store_minimum_order, entry.storeMinimumOrder);
            attributesBuilder.SetValue(description.store_available, entry.storeAvailable);
            attributesBuilder.SetValue(description.tags, entry.tags.ToArray());
            attributesBuilder.SetValue(description.colors, entry.colors.ToArray());
            attributesBuilder.SetValue(description.artistic_description, entry.artisticDescription);
            attributesBuilder.SetValue(description.brand, entry.brand);
            
        
            // Only the x and y of the size are written. Numbers use the invariant culture, so the
            // decimal separator is a dot: size (2, 1.5), glossiness 0.3 and asSteady true give 2,
            // 1.5, 0.3 and true in the JSON.
            var size = entry.textureApplyingSize;
            
            attributesBuilder.SetValue(description.texture_config, 
                $"{{\n" + 
                $"  \"size\": {{\n" + 
                $"    \"x\": {size.x.ToString(CultureInfo.InvariantCulture)},\n" + 
                $"    \"y\": {size.y.ToString(CultureInfo.InvariantCulture)}\n" + 
                $"  }},\n" +
                $"  \"glossiness\": {entry.textureApplyingGlossiness.ToString(CultureInfo.InvariantCulture)},\n" +
                $"  \"asSteady\": {(entry.textureApplyingAsSteady ? "true" : "false")}\n" +
                $"}}"
            );
            // Each texture storage becomes one attribute value through the shared converter.
            attributesBuilder.SetValue(description.texture_storage, entry.texturesStorage.Values,_textureStorageConverter.ConvertValueToAttribute);
            
            // Attributes set above replace existing ones with the same name and the rest are kept;
            // the merged list is materialized before the DTO's list is cleared and refilled.
            var updatedAttributes = attributesBuilder.Merge(productDto.Attributes);
            productDto.Attributes.Clear();
            productDto.Attributes.AddRange(updatedAttributes);

            return productDto;
        }

        private readonly TextureStorageConverter _textureStorageConverter = new TextureStorageConverter();
        private readonly FabricEntryDescription description = FabricEntryDescription.Instance;
    }
}
