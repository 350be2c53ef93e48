/*
 * Pairs a name string with a url string.
 */
namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    public class ProductFile
    {
        public string name;
        public string url;
    }
}
