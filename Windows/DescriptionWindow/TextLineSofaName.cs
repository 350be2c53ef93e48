/*
 * Shows the sofa name as the value and nameReplace as the label; visibility is never changed here.
 */
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using TMPro;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class TextLineSofaName : TextLineDescription
    {
        public override void SetSofa(SofaEntry sofa)
        {
            valueText.text = sofa.name;
            nameText.text = nameReplace;
        }
    }
}
