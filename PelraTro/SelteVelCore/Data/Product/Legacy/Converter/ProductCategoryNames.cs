/*
 * Category name strings kept as constants so that each literal is spelled in one place.
 */
namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    public static class ProductCategoryNames
    {
        public const string FABRIC_COLLECTION = "fabric_collection";
        public const string FABRIC = "fabric";
        public const string SOFA = "sofa";
    }
}
