/*
 * Two-way conversion between product DTOs and entry objects. The untyped form carries a settable
 * category id and the supported entry types, and a generic form adds typed methods.
 */
using System;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public interface IProductEntryConverter
    {
        int CategoryId { get; set; }
        Type[] SupportedEntryTypes { get; }

        object ConvertProductToEntry(ProductDto productDto);
        ProductDto ConvertEntryToProduct(object entry);
    }

    public interface IProductEntryConverter<TEntry> : IProductEntryConverter
    {
        /// <summary>
        /// Hides the untyped method that has the same parameter, and implementers must still supply
        /// both.
        /// </summary>
        new TEntry ConvertProductToEntry(ProductDto productDto);
        ProductDto ConvertEntryToProduct(TEntry entry);
    }
}
