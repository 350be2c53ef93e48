/*
 * Lists the attribute keys read for a fabric entry, each typed so that ProductAttributeMap picks
 * the matching parse. Scalar handles read only the first value: strings raw, and bool, float and
 * int parsed with a false or 0 fallback. Array handles keep every value that converts. The
 * instance is a per-thread singleton, so every read of a given field on one thread reuses the same
 * handle.
 */
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Description
{
    public class FabricEntryDescription: AbstractProductAttributesDescription<FabricEntryDescription>
    {
        public readonly GenericProductAttribute<FabricEntryDescription, TextureStorage[]> texture_storage;
        public readonly GenericProductAttribute<FabricEntryDescription, ProductType> product_type;
        public readonly GenericProductAttribute<FabricEntryDescription, FabricType> fabric_type;
        public readonly GenericProductAttribute<FabricEntryDescription, string[]> manufacturer_ids;
        public readonly GenericProductAttribute<FabricEntryDescription, string[]> similar_fabric_ids;
        public readonly GenericProductAttribute<FabricEntryDescription, string[]> companion_fabric_ids;
        public readonly GenericProductAttribute<FabricEntryDescription, bool> show_in_catalog;
        public readonly GenericProductAttribute<FabricEntryDescription, string> producing_country;
        public readonly GenericProductAttribute<FabricEntryDescription, string> design_type_name;
        public readonly GenericProductAttribute<FabricEntryDescription, string> rapport_size_description;
        /// <summary>
        /// Typed as string, so values such as roll width, density and abrasion resistance come back
        /// unparsed, with any units left in the text.
        /// </summary>
        public readonly GenericProductAttribute<FabricEntryDescription, string> fabric_roll_width;
        public readonly GenericProductAttribute<FabricEntryDescription, string> material_abrasion_resistance;
        public readonly GenericProductAttribute<FabricEntryDescription, string> material_density;
        public readonly GenericProductAttribute<FabricEntryDescription, string> material_direction;
        public readonly GenericProductAttribute<FabricEntryDescription, string[]> materials_list;
        public readonly GenericProductAttribute<FabricEntryDescription, FabricCare[]> care_list;
        public readonly GenericProductAttribute<FabricEntryDescription, FabricDetail[]> details_list;
        public readonly GenericProductAttribute<FabricEntryDescription, string> store_units;
        /// <summary>
        /// Parsed with the invariant culture and the comma as a group separator, so "1,5" reads as
        /// 15. A missing or unparsable price reads as 0.
        /// </summary>
        public readonly GenericProductAttribute<FabricEntryDescription, float> store_price;
        /// <summary>
        /// Parsed with the current culture as a whole integer; "10.0" fails and reads as 0.
        /// </summary>
        public readonly GenericProductAttribute<FabricEntryDescription, int> store_minimum_order;
        public readonly GenericProductAttribute<FabricEntryDescription, string> texture_config;
        /// <summary>
        /// Any non-empty text other than "false" reads as true here, and a missing attribute reads
        /// as false.
        /// </summary>
        public readonly GenericProductAttribute<FabricEntryDescription, bool> store_available;
        public readonly GenericProductAttribute<FabricEntryDescription, FabricTag[]> tags;
        public readonly GenericProductAttribute<FabricEntryDescription, UIColors[]> colors;
        public readonly GenericProductAttribute<FabricEntryDescription, string> artistic_description;
        public readonly GenericProductAttribute<FabricEntryDescription, string> brand;

        /// <summary>
        /// Field order here differs from the declaration order, which is harmless because each
        /// assignment is independent. Keys match field names except artistic_description.
        /// </summary>
        private FabricEntryDescription()
        {
            texture_storage = Field<TextureStorage[]>("texture_storage");
            product_type = Field<ProductType>("product_type");
            fabric_type = Field<FabricType>("fabric_type");
            manufacturer_ids = Field<string[]>("manufacturer_ids");
            similar_fabric_ids = Field<string[]>("similar_fabric_ids");
            companion_fabric_ids = Field<string[]>("companion_fabric_ids");
            show_in_catalog = Field<bool>("show_in_catalog");
            producing_country = Field<string>("producing_country");
            design_type_name = Field<string>("design_type_name");
            rapport_size_description = Field<string>("rapport_size_description");
            fabric_roll_width = Field<string>("fabric_roll_width");
            material_abrasion_resistance = Field<string>("material_abrasion_resistance");
            material_density = Field<string>("material_density");
            material_direction = Field<string>("material_direction");
            materials_list = Field<string[]>("materials_list");
            care_list = Field<FabricCare[]>("care_list");
            details_list = Field<FabricDetail[]>("details_list");
            store_units = Field<string>("store_units");
            brand = Field<string>("brand");
            store_price = Field<float>("store_price");
            store_minimum_order = Field<int>("store_minimum_order");
            texture_config = Field<string>("texture_config");
            store_available = Field<bool>("store_available");
            tags = Field<FabricTag[]>("tags");
            colors = Field<UIColors[]>("colors");
            // This key is Cyrillic text instead of a snake_case name, so incoming attribute names
            // must match this exact text; renaming the field leaves the lookup unchanged.
            artistic_description = Field<string>("Художественное описание");
        }
    }
}
