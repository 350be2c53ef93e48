/*
 * Wraps one path string as a UrlParam, storing it in a field tagged UrlField.
 */
namespace FileExtension.SelteVelCore.ApiNew.Api_v2
{
    public class PathParam : UrlParam
    {
        [UrlField]
        public string path;

        public PathParam(string path)
        {
            this.path = path;
        }
    }
}
