/*
 * Holds one price row: offer id, name, availability flag, and the price kept as text.
 */
using UnityEngine;

namespace Common.Parser
{
    public class CsvFabricPrice
    {
        public string name;
        public string offerId;
        public bool storeAvailable;
        public string storePrice;
    }
}
