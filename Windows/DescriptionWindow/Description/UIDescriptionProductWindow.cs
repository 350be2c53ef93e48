/*
 * Drives a product description panel that follows the current sofa and slides in and out through
 * an Animator bool. Init subscribes four global sofa and material events and does a first refresh,
 * and OnDestroy removes the same four handlers. Every refresh funnels into RefreshUi, which hands
 * the sofa and the current project's DTO to the content switcher. The Animator's Show parameter is
 * the only record of whether the panel is shown, and IsShow, HideIfShow and OnPressButtonShow all
 * read it.
 */
using Controllers;
using FileExtension.sdk.Tools;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using Windows.DownPanel;

namespace Windows.DescriptionWindow.Description
{
    public class UIDescriptionProductWindow : UIAbstractWindow
    {
        [SerializeField]
        private ProjectInfoSwitcher sofaProjectWindowContent;

        [Header("Animations")]
        private const string ShowNameAnimationParam = "Show";

        [SerializeField]
        private Animator _showHideAnimator;
        /// <summary>
        /// Hash of the Show parameter, set in Awake and used for every Animator bool read and
        /// write.
        /// </summary>
        private int _showHash;

        /// <summary>
        /// A single callback told the new state on each ShowHideWindow call. OnSwitchShowWindow
        /// replaces it rather than adding to it.
        /// </summary>
        private System.Action<bool> _onSwitchShowHide;

        public override int displayOrderPriority => 160;

        public override void Init(MenuManager manager)
        {
            base.Init(manager);
            GlobalEvents.SofaEntityUpdatedAction += RefreshUi;
            GlobalEvents.ShowSofaPartFabricAction += ShowSofaPartFabric;
            GlobalEvents.HideSofaPartFabricAction += HideSofaPartFabric;
            GlobalEvents.SofaMaterialUpdatedAction += SetApplied;
            // Fills the content immediately instead of waiting for the next sofa event.
            RefreshUi(Session.SessionInfo.CurrentSofa);
        }

        private void SetApplied(SofaEntry sofaEntry)
        {
            RefreshUi(sofaEntry);
        }

        private void HideSofaPartFabric()
        {
            
        }

        private void ShowSofaPartFabric(FabricEntry obj)
        {
           
        }

        private void Awake()
        {
            _showHash = Animator.StringToHash(ShowNameAnimationParam);
        }

        private void OnDestroy()
        {
            GlobalEvents.SofaEntityUpdatedAction -= RefreshUi;
            GlobalEvents.ShowSofaPartFabricAction -= ShowSofaPartFabric;
            GlobalEvents.HideSofaPartFabricAction -= HideSofaPartFabric;
            GlobalEvents.SofaMaterialUpdatedAction -= SetApplied;
        }

        public override void ShowWindow()
        {
            base.ShowWindow();
            RefreshUi(Session.SessionInfo.CurrentSofa);
        }

        public void UpdateCurrentSofaInfo()
        {
            RefreshUi(Session.SessionInfo.CurrentSofa);
        }

    
        public void RefreshUi(SofaEntry sofa)
        {
            // Passes the current project's DTO, or null when no project is set.
            RefreshUi(sofa, Session.SessionInfo.CurrentProject?.ProjectDto);
        }
        
        public void RefreshUi(SofaEntry sofa, Ru.Seltevel.Data.V2.ProjectDto projectDto)
        {
            // Does nothing when there is no sofa or it has no product entry.
            if (sofa?.ProductEntry == null)
                return;
            try
            {
                sofaProjectWindowContent.SetInfo(sofa, projectDto);
            }
            catch (System.Exception e)
            {
                // Exceptions from the content switcher are logged and swallowed, so a failing
                // refresh does not propagate into the event that triggered it.
                Debug.LogException(e);
            }
        }


        public async void OnPressButtonShow()
        {
            var isShow = _showHideAnimator.GetBool(_showHash);
            // The content is refreshed only when the panel is currently shown, just before it is
            // toggled.
            if (isShow) UpdateCurrentSofaInfo();
            // Waits for the LastUpdate stage of the player loop before flipping the Animator bool.
            await UniTask.Yield(PlayerLoopTiming.LastUpdate);
            _showHideAnimator.SetBool(_showHash, !isShow);
        }

        public void HideIfShow()
        {
            var isShow = IsShow();
            // Only hides; an already hidden panel is left as is.
            if (isShow) ShowHideWindow(!isShow);
        }

        public async void ShowHideWindow(bool isShow)
        {
            if (isShow)
            {
                // Showing first collapses the manager's expandable container and hides the down
                // panel.
                Manager.ActionExpandContainer(false);
                HideDownPanelWindow();
            }

            _showHideAnimator.SetBool(_showHash, isShow);
            _onSwitchShowHide?.Invoke(isShow);
        }

        private void HideDownPanelWindow()
        {
            var downPanel = Manager.GetWindow<UIDownPanelWindow>(UIWindow.DownPanel);
            // The down panel is hidden only when the manager returns one.
            if (downPanel != null)
                downPanel.SetVisibility(false);
        }

        public void OnSwitchShowWindow(System.Action<bool> action)
        {
            _onSwitchShowHide = action;
        }

        public bool IsShow()
        {
            return _showHideAnimator.GetBool(_showHash);
        }

        public void ExpandContainer(bool expansion)
        {
            // Expanding the container hides this panel; collapsing leaves it unchanged.
            if (expansion)
                ShowHideWindow(false);
        }
    }
}
