/*
 * Response envelope for Newtonsoft.Json, in which the JSON key "internal" maps to serverError and
 * Data returns data converted to a string.
 */
using System;
using Newtonsoft.Json;

namespace Wow.Common.WebRequests
{
    [Serializable]
    public class WebResponse
    {
        public WebResponseStatus status;
        [JsonIgnore]
        public string Data => data.ToString();
        public string message = "";
        [JsonProperty("internal")]
        public string serverError = "";
        public int statusCode = 200;
        [JsonProperty]
        public object data = "";
    }
}
