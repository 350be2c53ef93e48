/*
 * GetProductNeedUpdate's result: ids to download, ids to delete, and the server change reply.
 */
using FileExtension.SelteVelCore.ApiNew;
using Google.Protobuf.WellKnownTypes;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Api2
{
    public class UpdateProducts
    {
        public int[] updateProducts;
        public int[] deleteProducts;
        public ResourceChangesDto resourceChangesDto;
    }
}
