#nullable enable
using PelraTro.SelteVelCore.Common.Procedures;

namespace PelraTro.SelteVelCore.Api2
{
    public class RequestProductsProgressUpdate
    {
        public int CountAllProducts { get; set; }
        public int CountDownloaded { get; set; }
    }
}
