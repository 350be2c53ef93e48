/*
 * Dispatches conversions to registered converters. Product-to-entry goes by the product's
 * CategoryId, and entry-to-product goes by the entry's runtime type. An unknown category or type
 * gives null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl;
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    public class ProductToLegacyConverter : IProductEntryConverter
    {
        public int CategoryId { get; set; }
        public Type[] SupportedEntryTypes => converterByEntryType.Keys.ToArray();

        private readonly Dictionary<int, IProductEntryConverter> converterByCategoryId = new Dictionary<int, IProductEntryConverter>();
        private readonly Dictionary<Type, IProductEntryConverter> converterByEntryType = new Dictionary<Type, IProductEntryConverter>();

        public object ConvertProductToEntry(ProductDto productDto)
        {
            return GetConverterByCategoryId(productDto.CategoryId)?.ConvertProductToEntry(productDto);
        }

        [CanBeNull]
        public ProductDto ConvertEntryToProduct([NotNull] object entry)
        {
            // Lookup uses the exact runtime type, so an instance of a subclass of a registered
            // entry type finds no converter.
            return GetConverterByEntryType(entry.GetType())?.ConvertEntryToProduct(entry);
        }

        [CanBeNull]
        private IProductEntryConverter GetConverterByCategoryId(int categoryId)
        {
            return converterByCategoryId.TryGetValue(categoryId, out var converter) ? converter : null;
        }

        [CanBeNull]
        private IProductEntryConverter GetConverterByEntryType(Type type)
        {
            return converterByEntryType.TryGetValue(type, out var converter) ? converter : null;
        }

        public void RegisterConverter(
            int categoryId,
            IProductEntryConverter converter
        )
        {
            // Later registrations overwrite earlier ones for the same category id or entry type.
            // When two converters share an entry type, entry-to-product goes to the one registered
            // last.
            converterByCategoryId[categoryId] = converter;
            foreach (var type in converter.SupportedEntryTypes)
            {
                converterByEntryType[type] = converter;
            }
        }
    }
}
