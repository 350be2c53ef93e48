using System;

namespace Windows.DescriptionWindow
{
    /// <summary>
    /// Field names are the JSON keys, so renaming one stops it mapping.
    /// </summary>
    [Serializable]
    public class ContactMailJsonData
    {
        public string phone_number;
        public string info;
        public string email;
    }
}
