/*
 * Two-way mapping between a product attribute value DTO and a typed value, with one method for
 * each direction.
 */
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public interface IProductAttributeValueConverter<TValue>
    {
        TValue ConvertAttributeToValue(ProductAttributeValueDto attributeValue);
        ProductAttributeValueDto ConvertValueToAttribute(TValue value);
    }
}
