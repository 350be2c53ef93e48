/*
 * Serializable history entry whose Date parses the stored date string on every read.
 */
using System;
using Newtonsoft.Json;

namespace Wow.Common.Data
{
    [Serializable]
    public class HistoryChange
    {
        public string message;
        public string date;

        [JsonIgnore]
        public DateTime Date => DateTime.Parse(date);
    }
}
