/*
 * Converts between a product DTO and a collection entry in both directions. Reading fills plain
 * fields, using the base product when the name or description is empty, then reads attributes from
 * the base product and then from the product itself. Writing starts from a clone of the DTO the
 * entry was read from. It merges freshly built attributes into the existing ones, so attributes
 * not set here are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;
using Ru.Seltevel.Data.V2;

using UnityEngine;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class CollectionEntryConverter : AbstractProductEntryConverter<CollectionEntry>
    {
        public override CollectionEntry ConvertProductToEntry(ProductDto productDto)
        {
            // Timestamps are set before the try block, so they survive a later failure.
            var entry = new CollectionEntry()
            {
                UpdatedAt = productDto.UpdatedAt,
                CreatedAt = productDto.CreatedAt
            };
            try
            {
  
                entry.productId = productDto.ProductId;
                entry.OfferId = productDto.OfferId;
                entry.BaseOfferId = productDto.BaseProduct?.OfferId;
                entry.name = productDto.Name;

                if (string.IsNullOrEmpty(entry.name))
                {
                    entry.name = productDto.BaseProduct?.Name;
                }

                entry.description = productDto.Description;

                if (string.IsNullOrEmpty(entry.description))
                {
                    entry.description = productDto.BaseProduct?.Description;
                }

                // Disabled comes only from this product, never from its base product.
                entry.Disabled = productDto.Disabled;
                
                
                // The base product goes first so that values from the product's own attributes are
                // assigned last; each GetValue receives the field's current value.
                SetValues(entry, productDto.BaseProduct);
                SetValues(entry, productDto);
                // Keeps the source DTO so ConvertEntryToProduct can clone it and preserve fields
                // not mapped here.
                entry.ProductEntry = new ProductEntry {productDto = productDto};
            }
            catch (Exception)
            {
                // The failure is logged with the product id and swallowed; the entry is returned
                // with whatever was set before the throw.
                Debug.LogException(new Exception($"ProductDto -> CollectionEntry error, {productDto.ProductId}"));
            }

            return entry;
        }

        private void SetValues(CollectionEntry value, ProductDto productDto)
        {
            if (productDto == null)
            {
                return;
            }
            var attributeMap = new ProductAttributeMap<CollectionEntryDescription>(productDto.Attributes);

            value.manufacturerId = attributeMap.GetValue(description.manufacturer_id, value.manufacturerId);
            value.showInCatalog = attributeMap.GetValue(description.show_in_catalog, value.showInCatalog);
            value.storeSamplePrice = attributeMap.GetValue(description.store_sample_price, value.storeSamplePrice);
            value.fabricIds = attributeMap.GetValue(description.fabric_ids, value.fabricIds);
            value.category = attributeMap.GetValue(description.category, value.category);
            value.promote_collection_id = attributeMap.GetValue(description.promote_collection_id, value.promote_collection_id);
            value.brand = attributeMap.GetValue(description.brand, value.brand);
            value.caption = attributeMap.GetValue(description.caption, value.caption);

            try
            {
                // Texture storage is read only while the entry has none, so once the base product
                // pass fills it, the product's own texture_storage is skipped. Storages are keyed
                // by Quality, so duplicate qualities make ToDictionary throw, which is logged.
                if(value.texturesStorage == null || value.texturesStorage.Count == 0)
                {
                    value.texturesStorage = attributeMap.GetValue(description.texture_storage, _textureStorageConverter.ConvertAttributeToValue,
                        value.texturesStorage.Values.ToArray()).ToDictionary(it => it.Quality);
                }
            }
            catch(Exception e)
            {
                DebugCustom.LogException(e);
            }
        }

        public override ProductDto ConvertEntryToProduct(CollectionEntry entry)
        {
            // An entry without a stored DTO starts from an empty one.
            var productDto = entry.ProductEntry?.productDto?.Clone() ?? new ProductDto();

            productDto.Name = entry.name;
            productDto.OfferId = entry.OfferId;
            // An empty description is not written, so the cloned DTO keeps its previous one.
            if (!string.IsNullOrEmpty(entry.description))
            {
                productDto.Description = entry.description;
            }

            productDto.Disabled = entry.Disabled;
            productDto.ProductId = entry.productId;

            // CategoryId comes from the base converter; zero leaves the DTO's category unchanged.
            if (CategoryId != 0)
            {
                productDto.CategoryId = CategoryId;
            }

            var attributesBuilder = new ProductAttributeBuilder<CollectionEntryDescription>();

            attributesBuilder.SetValue(description.manufacturer_id, entry.manufacturerId);
            attributesBuilder.SetValue(description.show_in_catalog, entry.showInCatalog);
            attributesBuilder.SetValue(description.brand, entry.brand);
            attributesBuilder.SetValue(description.caption, entry.caption);
            attributesBuilder.SetValue(description.store_sample_price, entry.storeSamplePrice);
            attributesBuilder.SetValue(description.fabric_ids, entry.fabricIds.ToArray());
            attributesBuilder.SetValue(description.texture_storage, entry.texturesStorage.Values,_textureStorageConverter.ConvertValueToAttribute);

            // Merge indexes existing attributes by name, so duplicate names in the DTO make it
            // throw.
            var updatedAttributes = attributesBuilder.Merge(productDto.Attributes);
            // The merged list is already materialized, so clearing the DTO's attributes in place
            // loses nothing that is copied back.
            productDto.Attributes.Clear();
            productDto.Attributes.AddRange(updatedAttributes);

            return productDto;
        }

        private readonly TextureStorageConverter _textureStorageConverter = new TextureStorageConverter();
        private readonly CollectionEntryDescription description = CollectionEntryDescription.Instance;
    }
}
