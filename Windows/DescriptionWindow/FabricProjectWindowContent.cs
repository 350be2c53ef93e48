/*
 * Forwards a sofa and project to every tab assigned in the inspector, so all of them refresh
 * together from one call.
 */
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using Ru.Seltevel.Data.V2;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class FabricProjectWindowContent : MonoBehaviour
    {
        [SerializeField] 
        private TabUpdateBase[] tabs;
    
        public void RefreshUi(SofaEntry sofaEntry, ProjectDto projectDto)
        { 
            foreach (var tab in tabs)
            {
                tab.SetInfo(sofaEntry, projectDto);
            }
        }
    }
}
