/*
 * Passes the sofa to every PriceComponentBase under rootContent, including inactive ones, because
 * the true argument makes GetComponentsInChildren search inactive children too.
 */
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using Ru.Seltevel.Data.V2;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class InfoTab : TabUpdateBase
    {
        [SerializeField]
        private Transform rootContent;

        protected override void UpdateInfo(SofaEntry sofa, ProjectDto projectDto)
        {
            foreach (PriceComponentBase priceComponentBase in rootContent.GetComponentsInChildren<PriceComponentBase>(true))
            {
                priceComponentBase.SetSofa(sofa);
            }
        }
    }
}
