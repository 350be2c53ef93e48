/*
 * Holds the product DTO that an entry was built from, so converters can reach it again.
 */
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Entry
{
    public class ProductEntry
    {
        public ProductDto productDto;
    }
}
