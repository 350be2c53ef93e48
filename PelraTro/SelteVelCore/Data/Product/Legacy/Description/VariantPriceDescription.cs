/*
 * Describes the single price_category attribute, read as an int that becomes 0 when missing or
 * unparsable.
 */
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Description
{
    public class VariantPriceDescription: AbstractProductAttributesDescription<VariantPriceDescription>
    {
        public readonly GenericProductAttribute<VariantPriceDescription, int> price_category;

        private VariantPriceDescription() {
            price_category = Field<int>("price_category");
        }
    }
}
