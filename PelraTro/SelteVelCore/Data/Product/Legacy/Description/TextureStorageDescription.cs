/*
 * Names the attributes of one stored texture. Quality is typed as ImageQuality, and name, hash,
 * url and path are read as the first raw string.
 */
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Description
{
    class TextureStorageDescription : AbstractProductAttributesDescription<TextureStorageDescription>
    {
        public readonly GenericProductAttribute<TextureStorageDescription, ImageQuality> quality;
        public readonly GenericProductAttribute<TextureStorageDescription, string> name;
        public readonly GenericProductAttribute<TextureStorageDescription, string> hash;
        public readonly GenericProductAttribute<TextureStorageDescription, string> url;
        public readonly GenericProductAttribute<TextureStorageDescription, string> path;

        /// <summary>
        /// The class has no access modifier, so it is internal to its assembly, and the private
        /// constructor leaves Instance as the only source of objects.
        /// </summary>
        private TextureStorageDescription()
        {
            quality = Field<ImageQuality>("quality");
            name = Field<string>("name");
            hash = Field<string>("hash");
            url = Field<string>("url");
            path = Field<string>("path");
        }
    }
}
