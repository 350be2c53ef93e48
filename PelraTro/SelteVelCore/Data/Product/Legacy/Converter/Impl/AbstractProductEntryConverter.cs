/*
 * Base for converters between ProductDto and a single entry type TEntry. Subclasses supply the two
 * typed conversions, and the non-generic interface members forward to them. SupportedEntryTypes
 * reports TEntry as the only type, and its array is built anew on each read.
 */
using System;
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public abstract class AbstractProductEntryConverter<TEntry> : IProductEntryConverter<TEntry>, IProductEntryConverter
    {
        public int CategoryId { get; set; }
        public Type[] SupportedEntryTypes => new []{typeof(TEntry)};
        public abstract ProductDto ConvertEntryToProduct(TEntry entry);
        public abstract TEntry ConvertProductToEntry(ProductDto productDto);

        object IProductEntryConverter.ConvertProductToEntry(ProductDto productDto)
        {
            return ConvertProductToEntry(productDto);
        }

        [CanBeNull]
        public ProductDto ConvertEntryToProduct(object entry)
        {
            // An entry of any other type, or null, yields null instead of throwing.
            return entry is TEntry productEntry ? ConvertEntryToProduct(productEntry) : null;
        }
    }
}
