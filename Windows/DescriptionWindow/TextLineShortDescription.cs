/*
 * Shows the fixed label nameString and the sofa description passed through UpdateString. An empty
 * description keeps the old value text and hides the line.
 */
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using TMPro;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class TextLineShortDescription : PriceComponentBase
    {
        [SerializeField]
        protected TextMeshProUGUI valueText;

        [SerializeField]
        string nameString;

        public override void SetSofa(SofaEntry sofa)
        {
            nameText.text = nameString;
                    
            if (!string.IsNullOrEmpty(sofa.description))
                valueText.text = UpdateString(sofa.description);
            
            gameObject.SetActive(!string.IsNullOrEmpty(sofa.description));
        }

        public override string GetValueTextString()
        {
            return valueText.text;
        }
    }
}
