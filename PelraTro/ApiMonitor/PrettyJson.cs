/*
 * Re-indents JSON text, and returns null, blank or unparseable input unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelraTro.ApiMonitor
{
    public static class PrettyJson
    {
        public static string FormatJson(this string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return json;
            }

            try
            {
                return JToken.Parse(json).ToString(Formatting.Indented);
            }
            catch (JsonReaderException)
            {
                return json;
            }
        }
    }
}
