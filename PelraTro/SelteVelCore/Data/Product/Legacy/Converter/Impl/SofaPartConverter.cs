/*
 * Maps one sofa part to and from a single product attribute value. The part name is the value's
 * own text, while the fabric id and a JSON texture configuration travel as nested attributes.
 * Reading parses that JSON with the protobuf parser into angle, offset and tiling. Writing formats
 * the same three fields back with the protobuf JSON formatter.
 */
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;
using Google.Protobuf;
using Ru.Seltevel.Data.V2;
using UnityEngine;
using SofaPart = PelraTro.SelteVelCore.Data.Entry.SofaEntry.SofaPart;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class SofaPartConverter: IProductAttributeValueConverter<SofaPart>
    {
        /// <summary>
        /// Reads one part. Invalid texture JSON makes ParseJson throw out of this method.
        /// </summary>
        public SofaPart ConvertAttributeToValue(ProductAttributeValueDto attributeValue)
        {
            var sofaPart = new SofaPart();
            var attributesMap = new ProductAttributeMap<SofaPartDescription>(attributeValue.Attributes);
            sofaPart.partName = attributeValue.Value;
            sofaPart.fabricId = attributesMap.GetValue(description.fabric_id, (string) null);
            // When the texture configuration is absent, angle, offset and tiling keep SofaPart's
            // initial values.
            var textureConfig = attributesMap.GetValue(description.texture_config, (string) null);
            if (textureConfig != null)
            {
                var textureConfigDto = SofaPartTextureConfigDto.Parser.ParseJson(textureConfig);

                sofaPart.angle = textureConfigDto.Angle;
                sofaPart.offset = ProductConverterUtils.ToVector2(textureConfigDto.Offset);
                sofaPart.tiling = ProductConverterUtils.ToVector2(textureConfigDto.Tiling);
            }

            return sofaPart;
        }

        /// <summary>
        /// Writes one part. The texture configuration is always written, even when the part never
        /// had one.
        /// </summary>
        public ProductAttributeValueDto ConvertValueToAttribute(SofaPart value)
        {
            var attributesBuilder = new ProductAttributeBuilder<SofaPartDescription>();
            
            attributesBuilder.SetValue(description.fabric_id, value.fabricId);

            var sofaPartTextureConfigDto = new SofaPartTextureConfigDto
            {
                Angle = value.angle,
                Offset = ProductConverterUtils.ToVector2(value.offset),
                Tiling = ProductConverterUtils.ToVector2(value.tiling),
            };
            
            attributesBuilder.SetValue(
                description.texture_config,
                JsonFormatter.Default.Format(sofaPartTextureConfigDto)
            );

            
            // The part name goes in Value, and the fabric and texture settings go in the nested
            // attributes.
            ProductAttributeValueDto productAttributeValueDto = new ProductAttributeValueDto { Value = value.partName };
            productAttributeValueDto.Attributes.AddRange(
                attributesBuilder.Build()
                 );
            

            return productAttributeValueDto;
        }

        /// <summary>
        /// The shared SofaPartDescription instance supplies the nested attribute keys.
        /// </summary>
        private readonly SofaPartDescription description = SofaPartDescription.Instance;
    }
}
