/*
 * Shows the sofa's manufacturer by name. Each attribute value is treated as an id and looked up in
 * DataContainer.Manufacturers. The first id that resolves writes its name and stops the loop. Ids
 * that do not resolve are written raw and can be overwritten by later values. For example, values
 * "x" then "7", where only "7" resolves, end with the name for "7". The line is shown when the
 * attribute has any value at all.
 */
using System.Collections.Generic;
using Ru.Seltevel.Data.V2;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using TMPro;
using UnityEngine;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow
{
    public class TextLineManufacturer : TextLineDescription
    {
        public override void SetSofa(SofaEntry sofa)
        {
            var attribute = DictExtensions.GetValueOrDefault(sofa.attributeDictionary, nameAttribute);

            bool detect = false;
            if (attribute != null)
            {
                if (nameText != null) nameText.text = attribute.Name;
                if (!string.IsNullOrEmpty(nameReplace))
                {
                    nameText.text = nameReplace;
                }
                if (valueText != null)
                {
                    foreach (var attributeValue in attribute.Values)
                    {
                        // Any value, even one that is empty or not found, makes the line visible.
                        detect = true;
                        var manufId = attributeValue.Value;
                        var manufEntry = DataContainer.Manufacturers.GetValueOrDefault(manufId);
                        if(manufEntry != null)
                        {
                            valueText.text = manufEntry.name;
                            break;
                        }
                        else
                        {
                            valueText.text = manufId;
                        }                        
                    }                    
                }
            }
            else
            {
                Debug.LogWarning("Dont find attribute " + nameAttribute);
            }
            gameObject.SetActive(detect);
        }
    }
}
