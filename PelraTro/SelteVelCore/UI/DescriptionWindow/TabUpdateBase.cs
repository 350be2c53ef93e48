/*
 * Base for description tabs that redraw for a sofa and a project. SetInfo always stores the latest
 * pair but redraws only when the sofa id changes or IsInvalidateData says so, and only while
 * active. OnEnable redraws the stored pair, catching up on changes skipped while the tab was
 * hidden.
 */
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;
using UnityEngine;

namespace PelraTro.SelteVelCore.UI.DescriptionWindow
{
    public abstract class TabUpdateBase: MonoBehaviour
    {
        protected SofaEntry _sofa;
        protected ProjectDto _projectDto;

        protected abstract void UpdateInfo(SofaEntry sofa, ProjectDto projectDto);
        public virtual void SetInfo(SofaEntry sofa, ProjectDto projectDto) {
            if (_sofa == null || _sofa.id != sofa.id || IsInvalidateData()) {
                if (gameObject.activeInHierarchy) {
                    UpdateInfo(sofa, projectDto);
                }

            }
            _sofa = sofa;
            _projectDto= projectDto;
            
        }

        public virtual void OnEnable()
        {
            if (_sofa != null && _projectDto != null)
            {
                UpdateInfo(_sofa, _projectDto);
            }
        }

        /// <summary>
        /// Subclasses return true to force a redraw for an unchanged sofa; a project change alone
        /// does not redraw otherwise.
        /// </summary>
        protected virtual bool IsInvalidateData() {
            return false;
        }
    }
}
