/*
 * Maps a product file to one attribute value and back: the file name is the value's own text, and
 * the URL is held in a nested url attribute.
 */
using System;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl;
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class ProductFileConverter : IProductAttributeValueConverter<ProductFile>
    {
        private readonly ProductFileDescription description = ProductFileDescription.Instance;

        public ProductFile ConvertAttributeToValue(ProductAttributeValueDto attributeValue)
        {
            var productFile = new ProductFile();
            var attributeMap = new ProductAttributeMap<ProductFileDescription>(attributeValue.Attributes);

            productFile.name = attributeValue.Value;
            productFile.url = attributeMap.GetValue(description.url);

            return productFile;
        }

        public ProductAttributeValueDto ConvertValueToAttribute(ProductFile value)
        {
            var builder = new ProductAttributeBuilder<ProductFileDescription>();

            // A null URL marks a deletion, which Build ignores, so the value then carries no url
            // attribute.
            builder.SetValue(description.url, value.url);

            var attributeDto = new ProductAttributeValueDto
            {
                Value = value.name,
            };

            attributeDto.Attributes.AddRange(builder.Build());
            return attributeDto;
        }
    }
}
