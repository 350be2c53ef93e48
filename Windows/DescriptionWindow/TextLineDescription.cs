/*
 * Fills a label/value line from the sofa attribute named nameAttribute. The label uses the
 * attribute name unless nameReplace is set. All non-empty values are joined with commas and passed
 * through UpdateString; for example, values "A", "" and "B" give "A,B". The line stays active only
 * if at least one non-empty value was found.
 */
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using Ru.Seltevel.Data.V2;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Windows.DescriptionWindow
{
    public class TextLineDescription : PriceComponentBase
    {
        [SerializeField]
        protected TextMeshProUGUI valueText;

        [Header("Optional")]
        [SerializeField]
        protected string nameReplace;

        public override void SetSofa(SofaEntry sofa)
        {
            var attribute = DictExtensions.GetValueOrDefault(sofa.attributeDictionary, nameAttribute);
            
            bool detect = false;
            if (attribute != null)
            {
                if(nameText != null) nameText.text = attribute.Name;
                if (nameText != null && !string.IsNullOrEmpty(nameReplace))
                {
                    nameText.text = nameReplace;
                }
                // Without valueText, detect stays false, so the line is hidden even when the
                // attribute exists.
                if (valueText != null)
                {
                    List<string> list = new List<string>(); 
                    foreach (var attributeValue in attribute.Values)
                    {
                        if (!string.IsNullOrEmpty(attributeValue.Value))
                        {
                            list.Add(attributeValue.Value);
                            detect = true;
                        }
                    }
                    valueText.text = UpdateString(string.Join(",", list));
                }
            }
            else
            {
                Debug.LogWarning("Dont find attribute " + nameAttribute);
            }
            // A missing attribute also hides the line, and the old texts are kept.
            gameObject.SetActive(detect);
        }

        public override string GetValueTextString()
        {
            return valueText.text;
        }
    }
}
