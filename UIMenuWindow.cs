/*
 * Menu bar that turns button and toggle presses into MenuManager window actions: switching tabs,
 * settings, back, save, screenshot export, user agreement and returning to the start scene. Other
 * code sets which blocks are visible through ShowUiElements flags. ShowButtonInfo links a
 * sofa-info toggle to the product description window for a given sofa, keeping the two in step
 * both ways. Every listener is attached in Init, so it must run before any control is used.
 */
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using DefaultNamespace.Controllers;
using Session;
using UnityEngine;
using UnityEngine.UI;
using Windows.DescriptionWindow.Description;
using Windows.Screenshot;
using PelraTro.SelteVelCore;

public class UIMenuWindow : UIAbstractWindow
{
    [SerializeField] private GameObject _backBlock;
    [SerializeField] private Button _backButton;
    [SerializeField] private Button _buttonExitScene;
    [SerializeField] private Toggle _knowToggle;
    [SerializeField] private Button _logoTabButton;
    [SerializeField] private Button _sofaInfoButton;
    [SerializeField] private Toggle _toggleShowSofaInfo;
    [SerializeField] private Transform _toggleShowSofaInfoRoot;

    [Header("Secret UI")] [SerializeField] private Button _reloadSceneButton;
    [SerializeField] private Toggle _saveToggle;

    [Header("Side Blocks")] [SerializeField] private GameObject _searchBlock;
    [SerializeField] private FilterInputField _filterInputField;
    [SerializeField] private Toggle _sendToggle;
    [SerializeField] private UITab _fabricTab;
    [SerializeField] private UITab _sofaTab;
    [SerializeField] private GameObject _subButtonsBlock;
    [SerializeField] private UITabSelector _tabSelector;
    [SerializeField] private Button _optionsButton;
    [SerializeField] private Transform _optionButtonRoot;
    [SerializeField]
    private PelraTro.SelteVelCore.Common.Lib.SceneReference _startScene;

    public override int displayOrderPriority => 200;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        HideAllBlocks();

        // The logo returns to the menu window only from the catalog, sofa or product description
        // windows; elsewhere it does nothing.
        _logoTabButton.onClick.AddListener(() =>
        {
            if (Manager.IsWindowShown(UIWindow.pageCatalogWindow) || Manager.IsWindowShown(UIWindow.sofaWindow) ||
                Manager.IsWindowShown(UIWindow.descriptionProductWindow))
                Manager.ShowWindow(UIWindow.menuWindow);
        });

        // Each tab shows its window and drops the other tab's window from the manager's stack, so
        // only one of the two stays stacked.
        _fabricTab.tabButton.onClick.AddListener(() =>
        {
            Manager.ShowWindow(UIWindow.sofaWindow);
            Manager.RemoveWindowFromStack(UIWindow.pageCatalogWindow);
        });

        _sofaTab.tabButton.onClick.AddListener(() =>
        {
            Manager.ShowWindow(UIWindow.pageCatalogWindow);
            Manager.RemoveWindowFromStack(UIWindow.sofaWindow);
        });


        // Used as a button: any change, on or off, resets the toggle without notifying listeners
        // and then opens the save window.
        _saveToggle.onValueChanged.AddListener(state =>
        {
            _saveToggle.SetIsOnWithoutNotify(false);

            Manager.ShowWindow(UIWindow.uiSaveDecorWindow, false, false);
        });


        // On confirmation, local fabrics are removed and the account is reset before the start
        // scene loads; the cancel delegate does nothing.
        _buttonExitScene.onClick.AddListener(() => Manager.ActionShowMessage(
            "Вернуться в меню авторизации?",
            delegate
            {
                DataContainer.RemoveLocalFabrics();
                ResetAccountToAnonymous();

                UnityEngine.SceneManagement.SceneManager.LoadScene(_startScene.SceneName);
            },
            delegate { }));

        // Only switching on exports a screenshot; the completion callback turns the toggle off,
        // which re-enters this listener with false and returns early.
        _sendToggle.onValueChanged.AddListener(state =>
        {
            if (!state) return;

            ScreenShotComponent.instance.ExportScreenShot(() => { _sendToggle.isOn = false; });
        });


        // Only switching on opens the agreement; the toggle is not cleared here, ResetToggles does
        // that.
        _knowToggle.onValueChanged.AddListener(state =>
        {
            if (!state) return;

            Manager.ShowWindow(UIWindow.uiUserAgreement, false, false);
        });

        // Acts as a toggle for settings: a second press goes Back instead of opening it again.
        _optionsButton.onClick.AddListener(() =>
        {
            if (Manager.IsWindowShown(UIWindow.uiSettings))
                Manager.Back();
            else
                Manager.ShowWindow(UIWindow.uiSettings);
        });

        _backButton.onClick.AddListener(Manager.Back);

        // Each text change refilters content and forces a canvas update so the layout reflects it
        // in the same frame.
        _filterInputField.OnChangeText = (s) =>
        {
            Manager.ActionFilterContent();

            Canvas.ForceUpdateCanvases();
        };

        // Reloads whatever scene is active, by its build index.
        _reloadSceneButton.onClick.AddListener(() =>
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(
                UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        });

        // The cast requires descriptionSofaWindow to be a UIDescriptionProductWindow; otherwise
        // the call below gets a null reference.
        _sofaInfoButton.onClick.AddListener(() =>
        {
            Manager.ShowWindow(UIWindow.descriptionProductWindow, false, false);
            Manager.ShowWindow(UIWindow.descriptionSofaWindow, false, false);

            (Manager.GetWindow(UIWindow.descriptionSofaWindow) as UIDescriptionProductWindow).OnPressButtonShow();
        });

        // The sofa-info toggle stays hidden until ShowButtonInfo enables it.
        _toggleShowSofaInfoRoot.gameObject.SetActive(false);
    }


    void ResetAccountToAnonymous() => SessionInfo.UserData.ResetAccountToAnonymous();

    /// <summary>
    /// Shows or hides the info toggle and registers a callback so the toggle follows the window's
    /// shown state without firing its own listener. Passing a sofa replaces all of the toggle's
    /// listeners, so only the latest sofa is used. A null sofa keeps the previous listener.
    /// </summary>
    public void ShowButtonInfo(bool isShow, SofaEntry sofa = null)
    {
        _toggleShowSofaInfoRoot.gameObject.SetActive(isShow);

        var descriptionWindow = Manager.GetWindow(UIWindow.descriptionSofaWindow) as UIDescriptionProductWindow;

        if (descriptionWindow != null)
        {
            descriptionWindow.OnSwitchShowWindow(show => { _toggleShowSofaInfo.SetIsOnWithoutNotify(show); });
            if (!isShow)
                descriptionWindow.HideIfShow();
        }

        if (sofa != null)
        {
            _toggleShowSofaInfo.onValueChanged.RemoveAllListeners();
            // Each press shows the window, re-registers the state callback, then applies the
            // toggle state and refreshes the window with this sofa.
            _toggleShowSofaInfo.onValueChanged.AddListener(show =>
            {
                Manager.ShowWindow(UIWindow.descriptionSofaWindow, false, false);

                ConnectShowHideToggleShowInfo();

                descriptionWindow = Manager.GetWindow(UIWindow.descriptionSofaWindow) as UIDescriptionProductWindow;

                descriptionWindow.ShowHideWindow(show);
                descriptionWindow.RefreshUi(sofa);
            });
        }
    }

    void ConnectShowHideToggleShowInfo()
    {
        var descriptionWindow = Manager.GetWindow(UIWindow.descriptionSofaWindow) as UIDescriptionProductWindow;
        if (descriptionWindow != null)
        {
            descriptionWindow.OnSwitchShowWindow(show => { _toggleShowSofaInfo.SetIsOnWithoutNotify(show); });
        }
    }


    public override void UnselectAllTabs()
    {
        base.UnselectAllTabs();
        _tabSelector.UnselectAllTabs();
    }

    /// <summary>
    /// Each block is active exactly when its flag is set; for example SearchInput | ButtonBack
    /// shows the search and back blocks and hides the other five.
    /// </summary>
    public void ShowUiElements(UiElementsEnum elementsEnum)
    {
        // The local function tests the outer elementsEnum argument against the flag passed in.
        void SwitchByFlag(GameObject go, UiElementsEnum _elementsEnum)
        {
            go.SetActive(elementsEnum.IsFlagSet(_elementsEnum));
        }


        SwitchByFlag(_searchBlock, UiElementsEnum.SearchInput);
        SwitchByFlag(_subButtonsBlock, UiElementsEnum.SubButtonsBlock);
        SwitchByFlag(_backBlock, UiElementsEnum.ButtonBack);
        SwitchByFlag(_tabSelector.gameObject, UiElementsEnum.TabsButtons);
        SwitchByFlag(_buttonExitScene.gameObject, UiElementsEnum.ButtonExit);
        SwitchByFlag(_toggleShowSofaInfoRoot.gameObject, UiElementsEnum.SofaInfo);
        SwitchByFlag(_optionButtonRoot.gameObject, UiElementsEnum.OptionsButton);
    }

    /// <summary>
    /// Hides four blocks but shows the sofa-info root; the exit and options controls are left as
    /// they are.
    /// </summary>
    public void HideAllBlocks()
    {
        _searchBlock.Hide();
        _subButtonsBlock.Hide();
        _backBlock.Hide();
        _tabSelector.Hide();

        _toggleShowSofaInfoRoot.Show();
    }

    public string GetSearchTitle()
    {
        return _filterInputField.GetText();
    }


    public void ClearSearchTitle()
    {
        _filterInputField.ClearTextInInputField();
    }

    public void SelectFabricTab()
    {
        _tabSelector.SelectTab(_fabricTab);
    }

    public void SelectSofaTab()
    {
        _tabSelector.SelectTab(_sofaTab);
    }

    /// <summary>
    /// Resetting without notify keeps these toggles from opening windows or starting an export.
    /// </summary>
    public void ResetToggles()
    {
        _knowToggle.SetIsOnWithoutNotify(false);
        _sendToggle.SetIsOnWithoutNotify(false);
        _saveToggle.SetIsOnWithoutNotify(false);
    }
}
