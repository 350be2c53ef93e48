/*
 * Maps one texture storage to and from a product attribute value whose nested attributes carry
 * quality, hash, path and URL. Reading leaves any field null or unset when its attribute is
 * missing. Writing fills only the nested attributes, never the value's own text.
 */
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class TextureStorageConverter: IProductAttributeValueConverter<TextureStorage>
    {
        /// <summary>
        /// Reads one storage. A missing quality falls back to a null ImageQuality?.
        /// </summary>
        public TextureStorage ConvertAttributeToValue(ProductAttributeValueDto attributeValue)
        {
            var storage = new TextureStorage();
            var attributesMap = new ProductAttributeMap<TextureStorageDescription>(attributeValue.Attributes);
            // SofaEntryConverter keys its texture dictionary by this Quality.
            storage.Quality = attributesMap.GetValue<ImageQuality>(description.quality, default(ImageQuality?));
            storage.hash = attributesMap.GetValue(description.hash, (string) null);
            storage.Path = attributesMap.GetValue(description.path, (string) null);
            storage.Url = attributesMap.GetValue(description.url, (string) null);

            return storage;
        }

        /// <summary>
        /// Writes one storage as a value with only nested attributes.
        /// </summary>
        public ProductAttributeValueDto ConvertValueToAttribute(TextureStorage value)
        {
            var attributesBuilder = new ProductAttributeBuilder<TextureStorageDescription>();
            // Value stays unset, because the storage is described entirely by its nested
            // attributes.
            var attributeValueDto = new ProductAttributeValueDto();
            
            attributesBuilder.SetValue(description.quality, value.Quality);
            attributesBuilder.SetValue(description.hash, value.hash);
            attributesBuilder.SetValue(description.path, value.Path);
            attributesBuilder.SetValue(description.url, value.Url);

            
            attributeValueDto.Attributes.AddRange(
                attributesBuilder.Build()
            );

            return attributeValueDto;
        }
        
        /// <summary>
        /// The shared TextureStorageDescription instance supplies the nested attribute keys.
        /// </summary>
        private readonly TextureStorageDescription description = TextureStorageDescription.Instance;
    }
}
