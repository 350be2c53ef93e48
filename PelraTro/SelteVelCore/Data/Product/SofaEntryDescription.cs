/*
 * Declares attribute schemas for sofa products, sofa parts and product files. Each class passes
 * itself as the generic type argument. In its private constructor, each class binds every readonly
 * attribute field through Field<T>, giving a string key and a value type, such as TextureStorage[]
 * for texture_storage or SofaEntry.SofaPart[] for parts. The two smaller classes describe a part,
 * with a fabric id and a texture config, and a product file, with its url.
 */
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Data.Product.Legacy.Converter;
using PelraTro.SelteVelCore.Data.Product.Legacy.Description;

namespace PelraTro.SelteVelCore.Data.Product
{
    internal class SofaEntryDescription : AbstractProductAttributesDescription<SofaEntryDescription>
    {
        public readonly GenericProductAttribute<SofaEntryDescription, TextureStorage[]> texture_storage;
        public readonly GenericProductAttribute<SofaEntryDescription, ProductFile> bundle;

        public readonly GenericProductAttribute<SofaEntryDescription, string> manufacturer_id;
        public readonly GenericProductAttribute<SofaEntryDescription, string> promote_collection_id;

        public readonly GenericProductAttribute<SofaEntryDescription, string> default_fabric_id;

        public readonly GenericProductAttribute<SofaEntryDescription, bool> show_on_ads;

        public readonly GenericProductAttribute<SofaEntryDescription, SofaEntry.SofaPart[]> parts;

        public readonly GenericProductAttribute<SofaEntryDescription, float> model_scale_factor;

        //art Description
        public readonly GenericProductAttribute<SofaEntryDescription, string> artisticDescription;

        public readonly GenericProductAttribute<SofaEntryDescription, int> adsCollectionIdShow;

        //Тип мебели
        public readonly GenericProductAttribute<SofaEntryDescription, string> type_of_furniture;

        //Категория мебели
        public readonly GenericProductAttribute<SofaEntryDescription, string> furniture_group;
        //Форма мебели
        public readonly GenericProductAttribute<SofaEntryDescription, string> furniture_form;
        //Механизм трансформации
        public readonly GenericProductAttribute<SofaEntryDescription, string> transformation_type;
        //Стиль мебели
        public readonly GenericProductAttribute<SofaEntryDescription, string> furniture_style;

        /// <summary>
        /// Each attribute is bound to the string passed to Field, not to the field name, so
        /// renaming a field leaves its key unchanged. Because the constructor is private, code
        /// outside the class cannot call it directly.
        /// </summary>
        private SofaEntryDescription()
        {
            this.texture_storage = this.Field<TextureStorage[]>("texture_storage");
            this.bundle = this.Field<ProductFile>("bundle");
            this.manufacturer_id = this.Field<string>("manufacturer_id");
            this.promote_collection_id = this.Field<string>("promote_collection_id");
            this.default_fabric_id = this.Field<string>("default_fabric_id");
            this.show_on_ads = this.Field<bool>("show_on_ads");
            this.type_of_furniture = this.Field<string>("type_of_furniture");
            this.parts = this.Field<SofaEntry.SofaPart[]>("parts");
            this.model_scale_factor = this.Field<float>("model_scale_factor");
            // The key is a Cyrillic label, unlike the snake_case keys around it.
            this.artisticDescription = this.Field<string>("Художественное описание");
            // The key "adsCollectionProductIdShow" differs from the field name
            // adsCollectionIdShow, so a lookup must use the key string.
            this.adsCollectionIdShow = this.Field<int>("adsCollectionProductIdShow");
            this.furniture_group = this.Field<string>("furniture_group");
            this.furniture_form = this.Field<string>("furniture_form");
            this.transformation_type = this.Field<string>("transformation_type");
            this.furniture_style = this.Field<string>("furniture_style");
        }
    }

    internal class SofaPartDescription : AbstractProductAttributesDescription<SofaPartDescription>
    {
        public readonly GenericProductAttribute<SofaPartDescription, string> fabric_id;
        public readonly GenericProductAttribute<SofaPartDescription, string> texture_config;

        /// <summary>
        /// Binds the two part-level attributes to keys that match their field names.
        /// </summary>
        private SofaPartDescription()
        {
            this.fabric_id = this.Field<string>("fabric_id");
            this.texture_config = this.Field<string>("texture_config");
        }
    }

    internal class ProductFileDescription : AbstractProductAttributesDescription<ProductFileDescription>
    {
        public readonly GenericProductAttribute<ProductFileDescription, string> url;

        /// <summary>
        /// The only attribute of a product file is its url.
        /// </summary>
        private ProductFileDescription()
        {
            this.url = this.Field<string>("url");
        }
    }
}
