/*
 * Converts between a sofa product DTO and a flat SofaEntry, in both directions. Reading starts
 * from the base product's name, description and attributes, then lets the product itself override
 * them, and finally indexes the combined attributes by name. Writing starts from a clone of the
 * DTO the entry came from, rebuilds the sofa attributes through the nested part, texture and file
 * converters, and keeps only those that differ from the base product. Each SofaEntryDescription
 * key ties an entry field to its attribute in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;
using FileExtension.sdk.Tools;
using Google.Protobuf;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;
using UnityEngine;
using SofaPart = PelraTro.SelteVelCore.Data.Entry.SofaEntry.SofaPart;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class SofaEntryConverter : AbstractProductEntryConverter<SofaEntry>
    {
        /// <summary>
        /// Reads a DTO into a new entry and never throws; any exception is logged, and the entry is
        /// returned with only the fields set before the failure.
        /// </summary>
        public override SofaEntry ConvertProductToEntry(ProductDto productDto)
        {
            var entryShort = new SofaEntry();
            try
            {
                entryShort.OfferId = productDto.OfferId;
                entryShort.Disabled = productDto.Disabled;
                entryShort.productId = productDto.ProductId;
                // The base product is optional, so its fields are read with null propagation and
                // stay null when it is absent.
                entryShort.BaseOfferId = productDto.BaseProduct?.OfferId;
                entryShort.createdAt = productDto.CreatedAt.ToDateTime();
                entryShort.timestamp = productDto.UpdatedAt.ToDateTime();
                entryShort.description = productDto.BaseProduct?.Description;
                entryShort.name = productDto.BaseProduct?.Name;
                // The base product's text wins; the product's own text is used only when the base
                // gives null or empty. For example, a base name "Oslo" and a product name "Oslo
                // Grey" give "Oslo".
                if (String.IsNullOrEmpty(entryShort.description))
                {
                    entryShort.description = productDto.Description;
                }

                if (String.IsNullOrEmpty(entryShort.name))
                {
                    entryShort.name = productDto.Name;
                }

                // Both DTOs are kept so ConvertEntryToProduct can clone the product and restore
                // the base link.
                entryShort.ProductEntry = new ProductEntry { productDto = productDto };
                entryShort.ProductEntryBase = new ProductEntry { productDto = productDto.BaseProduct };

                // The order matters: the base is applied first and the product second. Each read
                // passes the current field as its fallback, so a base value stays unless the
                // product has its own attribute.
                SetValues(entryShort, productDto.BaseProduct);
                SetValues(entryShort, productDto);
                
                // Keyed by attribute name, so a later attribute with the same name replaces an
                // earlier one.
                foreach (var productAttributeDto in entryShort.AttributesCombine)
                {
                    entryShort.attributeDictionary[productAttributeDto.Name] = productAttributeDto;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Error convert {productDto.ProductId} - {e.Message}");
            }

            return entryShort;
        }

        /// <summary>
        /// One instance of each nested converter is shared by every conversion this converter
        /// makes.
        /// </summary>
        private readonly TextureStorageConverter _textureStorageConverter = new TextureStorageConverter();
        private readonly ProductFileConverter _productFileConverter = new ProductFileConverter();
        private readonly SofaPartConverter _sofaPartConverter = new SofaPartConverter();

        /// <summary>
        /// Copies one DTO's attributes and variants onto the entry. It is called once for the base
        /// product and once for the product.
        /// </summary>
        private void SetValues(SofaEntry value, ProductDto productDto)
        {
            // The base product may be missing, and then nothing is overlaid.
            if (productDto == null)
            {
                return;
            }
            
            ProductAttributeMap<SofaEntryDescription> attributesMap = new ProductAttributeMap<SofaEntryDescription>(productDto.Attributes);
            // A bundle attribute sets both the bundle name and its download URL. Without one, both
            // keep their earlier values.
            var bundleFile = attributesMap.GetValue(description.bundle, _productFileConverter.ConvertAttributeToValue, null);
            if (bundleFile != null)
            {
                value.bundleName = bundleFile.name;
                value.bundleDownloadUrl = bundleFile.url;
            }

            value.manufacturerId = attributesMap.GetValue(description.manufacturer_id, value.manufacturerId);
            value.modelScaleFactor = attributesMap.GetValue(description.model_scale_factor, value.modelScaleFactor);
            value.promoteCollectionId = attributesMap.GetValue(description.promote_collection_id, value.promoteCollectionId);
            value.defaultFabricId = attributesMap.GetValue(description.default_fabric_id, value.defaultFabricId);
            value.showOnAds = attributesMap.GetValue(description.show_on_ads, value.showOnAds);
            value.artisticDescription = attributesMap.GetValue(description.artisticDescription, value.artisticDescription);
            value.adsCollectionProductIdShow = attributesMap.GetValue(description.adsCollectionIdShow, value.adsCollectionProductIdShow);
            value.typeOfFurniture = attributesMap.GetValue(description.type_of_furniture, value.typeOfFurniture);
            value.furniture_style = attributesMap.GetValue(description.furniture_style, value.furniture_style);
            value.furniture_group = attributesMap.GetValue(description.furniture_group, value.furniture_group);
            value.furniture_form = attributesMap.GetValue(description.furniture_form, value.furniture_form);
            value.transformation_type = attributesMap.GetValue(description.transformation_type, value.transformation_type);

            // The variants are cleared on every call, so after both calls the entry holds only the
            // product's variants, even when the product has none.
            value.VariantCollection.Clear();
            
            // If parsing parts or textures throws, the failure is ignored and the field keeps its
            // earlier list or dictionary.
            try
            {
                value.parts = attributesMap.GetValue(description.parts, _sofaPartConverter.ConvertAttributeToValue, value.parts.ToArray()).ToList();
                // Texture storages are keyed by Quality. Two storages with the same Quality make
                // ToDictionary throw, which the empty catch swallows.
                value.texturesStorage = attributesMap.GetValue(description.texture_storage, _textureStorageConverter.ConvertAttributeToValue, value.texturesStorage.Values.ToArray()).ToDictionary(it => it.Quality, it => it);
            }
            catch
            {
                
            }

            try
            {
                foreach (var productVariant in productDto.Variants)
                {
                    var variant = new Variant { sid = productVariant.Sid, price = productVariant.Price };
                    value.VariantCollection.Add(variant);

                    // Each attribute and each value overwrites the same two fields, so a variant
                    // keeps only the last ones. For example, attribute "color" with values [red,
                    // blue] gives name "color" and value "blue".
                    foreach (var productVariantAttribute in productVariant.Attributes)
                    {
                        variant.name = productVariantAttribute.Name;

                        foreach (var value1 in productVariantAttribute.Values)
                        {
                            variant.value = value1.Value;
                        }
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Builds a DTO from the entry. Unlike the reverse direction, an exception here is printed
        /// and then rethrown.
        /// </summary>
        public override ProductDto ConvertEntryToProduct(SofaEntry entry)
        {
            // Clone gives a protobuf deep copy, so edits below leave the entry's stored DTO
            // unchanged. An entry without one starts from an empty DTO.
            var productDto = entry.ProductEntry?.productDto?.Clone() ?? new ProductDto();
            try
            {
                productDto.Name = entry.name;
                productDto.Description = entry.description;
                productDto.Disabled = entry.Disabled;
                // A CategoryId of zero is treated as unset, and then the DTO's own category is
                // kept.
                if (CategoryId != 0)
                {
                    productDto.CategoryId = CategoryId;
                }

                ProductAttributeBuilder<SofaEntryDescription> attributesBuilder = new ProductAttributeBuilder<SofaEntryDescription>();

                // The bundle is always written from the name and URL, even when both are null.
                var productFile = new ProductFile { name = entry.bundleName, url = entry.bundleDownloadUrl };
                attributesBuilder.SetValue(description.bundle, productFile, _productFileConverter.ConvertValueToAttribute);
                attributesBuilder.SetValue(description.manufacturer_id, entry.manufacturerId);
                attributesBuilder.SetValue(description.model_scale_factor, entry.modelScaleFactor);
                attributesBuilder.SetValue(description.manufacturer_id, entry.manufacturerId);
                attributesBuilder.SetValue(description.promote_collection_id, entry.promoteCollectionId);
                attributesBuilder.SetValue(description.default_fabric_id, entry.defaultFabricId);
                attributesBuilder.SetValue(description.show_on_ads, entry.showOnAds);
                attributesBuilder.SetValue(description.parts, entry.parts, _sofaPartConverter.ConvertValueToAttribute);
                attributesBuilder.SetValue(description.texture_storage, entry.texturesStorage.Values, _textureStorageConverter.ConvertValueToAttribute);
                attributesBuilder.SetValue(description.adsCollectionIdShow, entry.adsCollectionProductIdShow);
                attributesBuilder.SetValue(description.type_of_furniture, entry.typeOfFurniture);
                attributesBuilder.SetValue(description.furniture_group, entry.furniture_group);
                attributesBuilder.SetValue(description.furniture_form, entry.furniture_form);
                attributesBuilder.SetValue(description.transformation_type, entry.transformation_type);
                attributesBuilder.SetValue(description.furniture_style, entry.furniture_style);

                productDto.BaseProduct = entry.ProductEntryBase?.productDto;
                // Combines the rebuilt sofa attributes with those already on the cloned DTO, then
                // replaces the DTO's list with the filtered result below.
                var modifyAttributes = attributesBuilder.Merge(productDto.Attributes);
                productDto.Attributes.Clear();
                // With no base product, an empty base is used, so every attribute is kept.
                var compareOverrideAttributes = CompareOverrideAttributes(productDto.BaseProduct?.Attributes ?? Enumerable.Empty<ProductAttributeDto>(), modifyAttributes);

                productDto.Attributes.AddRange(compareOverrideAttributes);

                // Variants come back from the source DTO, not from entry.VariantCollection. An
                // entry with no source DTO ends up with no variants.
                productDto.Variants.Clear();

                if (entry?.ProductEntry?.productDto?.Variants != null)
                {
                    productDto.Variants.AddRange(entry.ProductEntry.productDto.Variants);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return productDto;
        }

        /// <summary>
        /// Returns the child attributes that are absent from the base, or that differ from the base
        /// attribute with the same name, in child order. For example, base {color=red, size=L} and
        /// child {color=red, size=XL, legs=4} give [size=XL, legs=4].
        /// </summary>
        private List<ProductAttributeDto> CompareOverrideAttributes(
            IEnumerable<ProductAttributeDto> baseAttributes,
            IEnumerable<ProductAttributeDto> childAttributes
            
            )
        {
            var result = new List<ProductAttributeDto>();

            // Duplicate attribute names in the base make ToDictionary throw.
            var baseAttributesMap = baseAttributes.ToDictionary(x => x.Name, x => x);

            foreach (var childAttribute in childAttributes)
            {
                var parentAttribute = DictExtensions.GetValueOrDefault(baseAttributesMap, childAttribute.Name);
                if (parentAttribute != null)
                {
                    // Equals on protobuf messages compares by value, so an identical attribute
                    // inherited from the base is dropped.
                    if (!childAttribute.Equals(parentAttribute))
                    {
                        result.Add(childAttribute);
                    }
                }
                else
                {
                    result.Add(childAttribute);
                }
            }

            return result;
        }

        
        /// <summary>
        /// The shared SofaEntryDescription instance supplies the attribute keys for both
        /// directions.
        /// </summary>
        private readonly SofaEntryDescription description = SofaEntryDescription.Instance;
    }
}
