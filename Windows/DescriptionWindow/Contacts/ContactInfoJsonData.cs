using System;
using System.Linq;

namespace Windows.DescriptionWindow.Contacts
{
    [Serializable]
    public class ContactInfoJsonData
    {
        public string name;
        public string city;
        public string address;
        public string email;
        public string work_time;
        public string[] phone_number;

        /// <summary>
        /// True when any text field or any phone number has non-whitespace content. The phone check
        /// runs only when the array is present.
        /// </summary>
        public bool IsValidateData()
        {
            return new[] { name, city, address, email, work_time }.Any(field => !string.IsNullOrWhiteSpace(field))
                   || phone_number != null && phone_number.Any(phone => !string.IsNullOrWhiteSpace(phone));
        }
    }
}
