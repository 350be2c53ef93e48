/*
 * Shows either the sofa-project or the fabric-project content, depending on whether the current
 * session project is a sofa project. Both panels are refreshed, including the hidden one.
 */
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using NaughtyAttributes;
using Ru.Seltevel.Data.V2;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class ProjectInfoSwitcher : MonoBehaviour
    {
        [SerializeField] 
        private SofaProjectWindowContent _sofaProject;
        [SerializeField] 
        private FabricProjectWindowContent _fabricProject;

        /// <summary>
        /// Product id of the last sofa passed in, shown read-only in the inspector.
        /// </summary>
        [Header("Debug")] 
        [ReadOnly]
        public int sofaProductId;
        
        public void SetInfo(SofaEntry sofa, ProjectDto projectDto)
        {
            sofaProductId = sofa.productId;
            if (InfoFacade.IsSofaProject())
            {
                _sofaProject.Show();
                _fabricProject.Hide();
            }
            else
            {
                _sofaProject.Hide();
                _fabricProject.Show();
            }

            _sofaProject.RefreshUi(sofa, projectDto);
            _fabricProject.RefreshUi(sofa, projectDto);
        }
    }
}
