/*
 * Holds the string keys read from project attribute dictionaries, such as show_all_fabrics, which
 * RequestUtils checks for "1", plus two category values.
 */
using System;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Api2
{
    public class ProjectAttributesKeys
    {
        public const string Type = "type";
        public const string Category = "category";
        public const string ShowAllFabricsBool = "show_all_fabrics";

        public const string Info = "info";

        public const string PhoneNumber = "phone_number";

        public const string Contacts = "contacts";
    }

    public class ProjectAttributesValues
    {
        /// <summary>
        /// Values are Russian strings and must match the data exactly as written.
        /// </summary>
        public const string Sofas = "Диваны";
        public const string Fabrics = "Ткани";
    }
}
