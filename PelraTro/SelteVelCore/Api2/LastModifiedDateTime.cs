/*
 * Saved sync state: the server's product change timestamp and a userMod string.
 */
using Google.Protobuf.WellKnownTypes;
using UnityEngine.Events;

namespace PelraTro.SelteVelCore.Api2
{
    public class LastModifiedDateTime
    {
        public Timestamp products_last_modified;
        public  string userMod;
    }
}
