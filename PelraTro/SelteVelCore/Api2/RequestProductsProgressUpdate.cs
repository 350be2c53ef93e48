/*
 * Holds a total product count and a downloaded count for reporting progress.
 */
#nullable enable

namespace PelraTro.SelteVelCore.Api2
{
    public class RequestProductsProgressUpdate
    {
        public int CountAllProducts { get; set; }
        public int CountDownloaded { get; set; }
    }
}
