/*
 * Shows a paged set of tips. Init wires the close button and gives the tip pages to the page view.
 * Each show hides the side panels, goes back to the first page and sets UISofaPainting.IsActive to
 * false; HideWindow sets it back to true. Closing hides the FAQ window and resets the menu
 * toggles.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class UITutorialWindow : UIAbstractWindow
{
    [SerializeField] private Button _buttonClose;

    [SerializeField] private UIPageView _pageView;

    [SerializeField, ReorderableList] private List<RectTransform> _tipsPages;

    [SerializeField] private GameObject _infoFullAccess;
    [SerializeField] private GameObject _infoUserAccess;

    public override int displayOrderPriority { get; } = 350;


    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        _buttonClose.onClick.AddListener(Return);

        _pageView.SetAllPages(_tipsPages);
    }

    public override void ShowWindow()
    {
        base.ShowWindow();

        // Manager is checked because ShowWindow may run before Init has set it.
        if (Manager != null)
        {
            Manager.ActionHideSidePanels();
        }

        _pageView.SetPage(0);

        UISofaPainting.IsActive = false;
    }

    public override void HideWindow()
    {
        base.HideWindow();

        UISofaPainting.IsActive = true;
    }

    private void Return()
    {
        Manager.HideWindow(UIWindow.FAQ);
        Manager.ActionResetMenuToggles();
    }
}
