/*
 * Inspector-editable entry naming a sofa attribute to export, with an optional display name.
 */
using PelraTro.SelteVelCore.Data.Entry;
using System;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    [Serializable]
    public class SofaAttributeExport
    {
        public ExportDataFrom exportDataFrom;

        public string attributeName;

        [Header("Optional")]
        public string printAttributeName;


        /// <summary>
        /// The print name is used when set; null or empty falls back to attributeName.
        /// </summary>
        public string GetPrintName()
        {
            if (!string.IsNullOrEmpty(printAttributeName))
                return printAttributeName;

            return attributeName;
        }
    }
}
