/*
 * Name and path of a file, plus its creation and modification timestamps.
 */
using Google.Protobuf.WellKnownTypes;

namespace PelraTro.SelteVelCore.Common.GifAnimation
{
    public class ApiDownloadFileInfo
    {
        public string name;
        public string path;
        public Timestamp created;
        public Timestamp modified;
    }
}
