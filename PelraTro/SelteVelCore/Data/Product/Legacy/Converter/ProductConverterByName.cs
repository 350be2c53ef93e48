/*
 * Builds a ProductToLegacyConverter from a fixed table that maps category names to entry
 * converters, resolving each name through the category service.
 */
using System.Collections.Generic;
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    public static class ProductConverterByName
    {
        /// <summary>
        /// The converter instances are shared statics, so every Create call reassigns CategoryId on
        /// the same objects.
        /// </summary>
        public static readonly IDictionary<string, IProductEntryConverter> Values = new Dictionary<string, IProductEntryConverter>
        {
            {ProductCategoryNames.FABRIC_COLLECTION, new CollectionEntryConverter()},
            {ProductCategoryNames.FABRIC, new FabricEntryConverter()},
            {ProductCategoryNames.SOFA, new SofaEntryConverter()},
        };

        public static ProductToLegacyConverter Create(ICategoryService categoryService)
        {
            var converter = new ProductToLegacyConverter();
            foreach (var (name, productEntryConverter) in Values)
            {
                var category = categoryService.FindByName(name);
                if (category != null)
                {
                    productEntryConverter.CategoryId = category.Id;
                    converter.RegisterConverter(category.Id, productEntryConverter);
                }
                else
                    Debug.LogError("category not found: " + name);
            }

            return converter;
        }
    }
}
