/*
 * Numeric category ids for collections (1), fabrics (2) and sofas (3).
 */
namespace FileExtension.SelteVelCore.ApiNew.Api_v2
{
    public enum CategoryIdV2
    {
        Collection = 1,
        Fabric = 2,
        Sofa = 3,
    }
}
