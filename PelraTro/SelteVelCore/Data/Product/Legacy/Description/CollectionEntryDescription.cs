/*
 * Lists the attribute keys read for a collection entry. Each handle carries the value type that
 * selects which ProductAttributeMap.GetValue overload parses it.
 */
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Description
{
    public class CollectionEntryDescription: AbstractProductAttributesDescription<CollectionEntryDescription>
    {
        /// <summary>
        /// String-array handles keep every non-null value of the attribute, while plain string
        /// handles take only the first value.
        /// </summary>
        public readonly GenericProductAttribute<CollectionEntryDescription, string[]> manufacturer_id;
        public readonly GenericProductAttribute<CollectionEntryDescription, string[]> fabric_ids;
        /// <summary>
        /// Bool, float and int handles read only the first value and fall back to false or 0 when
        /// it is missing or does not parse.
        /// </summary>
        public readonly GenericProductAttribute<CollectionEntryDescription, bool> show_in_catalog;
        public readonly GenericProductAttribute<CollectionEntryDescription, float> store_sample_price;
        public readonly GenericProductAttribute<CollectionEntryDescription, TextureStorage[]> texture_storage;
        public readonly GenericProductAttribute<CollectionEntryDescription, int> category;
        public readonly GenericProductAttribute<CollectionEntryDescription, string> promote_collection_id;
        public readonly GenericProductAttribute<CollectionEntryDescription, string> brand;
        public readonly GenericProductAttribute<CollectionEntryDescription, string> caption;

        /// <summary>
        /// The constructor is private, so Instance, which creates the object through Activator with
        /// nonpublic access, is the only way to get one. Each key is spelled the same as its field.
        /// </summary>
        private CollectionEntryDescription()
        {
            manufacturer_id = Field<string[]>("manufacturer_id");
            fabric_ids = Field<string[]>("fabric_ids");
            show_in_catalog = Field<bool>("show_in_catalog");
            store_sample_price = Field<float>("store_sample_price");
            texture_storage = Field<TextureStorage[]>("texture_storage");
            category = Field<int>("category");
            promote_collection_id = Field<string>("promote_collection_id");
            brand = Field<string>("brand");
            caption = Field<string>("caption");
        }
    }
}
