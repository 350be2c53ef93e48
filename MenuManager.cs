/*
 * Drives the menu scene from start-up to interactive use. Start-up shows the loading window and
 * reads the saved session and data from disk. It then refreshes them from the server and, if the
 * data is still not viable, switches to a fallback scene; otherwise it shows the preloaded windows
 * and the start window. Windows are created on demand, from a serialized prefab or from Resources
 * by title, and kept in _allWindows so each title maps to one instance. _activeWindow and the
 * _previousWindows stack drive Back navigation, OrderWindows restacks the windows by priority, and
 * the Action methods forward UI commands to specific registered windows. Network errors raised by
 * NetworkSenderV1 are shown in the message window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelraTro;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiWindows.AuthorizationWindow;
using PelraTro.UiWindows.MessageWindow;
using DefaultNamespace.Controllers;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using FileExtension.sdk.Tools;
using Ru.Seltevel.Data.V2;
using UniRx.Async;
using Windows.DescriptionWindow.Description;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using PelraTro.SelteVelCore;
using Wow.Common.Data;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Parent transform for every window instantiated by either ShowWindow overload.
    /// </summary>
    [SerializeField] private RectTransform _windowsContainer;
    /// <summary>
    /// Prefabs instantiated and registered in ShowFirstWindow, so they exist before the start
    /// window appears and before the menu and message windows are cached.
    /// </summary>
    [SerializeField] private List<UIAbstractWindow> _preloadedWindows;
    /// <summary>
    /// Prefab shown and made the active window at the end of ShowFirstWindow.
    /// </summary>
    [SerializeField] private UIAbstractWindow _startWindow;

    /// <summary>
    /// Handed to ScreenCapExporter in Start; the screenshot camera's object is deactivated right
    /// after assignment.
    /// </summary>
    [SerializeField] private Camera _screenShotCamera;
    [SerializeField] private Camera _backCamera;

    /// <summary>
    /// Scene loaded by InitAsync when UpdateLocalDataFromServer reports that the local data is not
    /// viable.
    /// </summary>
    [SerializeField] private SceneReference _sceneLoadIfErrorDB;
    /// <summary>
    /// Shows the error dialogs during the server update; those calls are awaited, so the update
    /// continues only after each returned task completes.
    /// </summary>
    [SerializeField] private MessageWindowSceneLoader _messageWindowSceneLoader;

    [SerializeField] private SofaController _sofaController;

    /// <summary>
    /// Set only when a ShowWindow overload gets isSetAsActive; Back hides it and asks it whether
    /// history should be restored.
    /// </summary>
    private UIAbstractWindow _activeWindow;

    /// <summary>
    /// Cached in ShowFirstWindow and null before then, so the menu-related actions do nothing until
    /// start-up finishes.
    /// </summary>
    private UIMenuWindow _menuWindow;

    /// <summary>
    /// The first read with no cached instance shows the message window, creating it if needed, and
    /// caches it once it is registered. Any caller that only wants a reference therefore also makes
    /// the window visible.
    /// </summary>
    private UIMessageWindow MessageWindow
    {
        get
        {
            if (_messageWindow == null)
            {
                ShowWindow(UIWindow.MessageWindow);

                if (_allWindows.ContainsKey(UIWindow.MessageWindow))
                {
                    _messageWindow = (UIMessageWindow) _allWindows[UIWindow.MessageWindow];
                }
            }

            return _messageWindow;
        }
    }

    private UIMessageWindow _messageWindow;

    /// <summary>
    /// Info Text of the loading window, looked up lazily by SetTextInfo.
    /// </summary>
    private Text _textInfo;

    /// <summary>
    /// Back-navigation history; the top entry is the window that Back restores.
    /// </summary>
    private Stack<UIAbstractWindow> _previousWindows = new Stack<UIAbstractWindow>();
    /// <summary>
    /// One instance per title; Dictionary.Add throws if a title is registered twice.
    /// </summary>
    private Dictionary<UIWindow?, UIAbstractWindow> _allWindows = new Dictionary<UIWindow?, UIAbstractWindow>();

    /// <summary>
    /// Set true only at the end of ShowFirstWindow; being static, it is not reset when another
    /// MenuManager is created.
    /// </summary>
    public static bool Initialized { get; private set; } = false;
    /// <summary>
    /// Title of the window on top of the history stack; it keeps its last value when the stack
    /// becomes empty.
    /// </summary>
    public UIWindow? PreviousWindow { get; private set; }
    
    private static MenuManager _instance;

    /// <summary>
    /// Lazy scene lookup; if no MenuManager exists it returns null and searches again on the next
    /// access.
    /// </summary>
    public static MenuManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MenuManager>();
            }
            return _instance;
        }
    }

    // Use this for initialization
    void Start()
    {
        // InitAsync runs synchronously up to its first await that has not completed; Start then
        // subscribes the error handler while initialization continues later.
        try
        {
            ScreenCapExporter.renderCamera1 = _screenShotCamera;
            ScreenCapExporter.backCamera2 = _backCamera;

            ScreenCapExporter.renderCamera1.gameObject.SetActive(false);
            InitAsync();

            NetworkSenderV1.OnErrorHandler += NetworkSenderOnOnErrorHandler;
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
        }
    }

    /// <summary>
    /// The event is static, so unsubscribing stops it from holding this destroyed manager and
    /// calling into it.
    /// </summary>
    private void OnDestroy()
    {
        NetworkSenderV1.OnErrorHandler -= NetworkSenderOnOnErrorHandler;
    }

    /// <summary>
    /// Routes every NetworkSenderV1 error to the message window, creating that window on first use.
    /// </summary>
    private void NetworkSenderOnOnErrorHandler(ErrorNetworkReply error)
    {
        ShowErrorReplyMessage(error);
    }

    /// <summary>
    /// If the loading window is not registered yet, the text is dropped and the lookup is retried
    /// on the next call.
    /// </summary>
    private void SetTextInfo(string text)
    {
        if (_textInfo == null)
        {
            _textInfo = _allWindows.ContainsKey(UIWindow.LoadSofaWindow)
                ? (_allWindows[UIWindow.LoadSofaWindow] as UILoadSofaWindow)?.info
                : null;
        }
        if(_textInfo != null)
            _textInfo.text = text;
    }

    /// <summary>
    /// Update data from server
    /// </summary>
    /// <returns> If false data is not viable and can't work anymore</returns>
    private async UniTask<bool> UpdateLocalDataFromServer()
    {
        // Passed by ref to the connectivity check; this method does not read it otherwise.
        int state = 0;
        if (InternetActivityIndicator.IsConnectedToInternet(ref state))
        {
            SetTextInfo("Авторизация");

            try
            {
                // Two steps: an existing token is refreshed first; if there is still no token
                // afterwards, a login with the default user's credentials follows. Failures are
                // logged and shown, and the method carries on.
                if (Session.SessionInfo.UserData != null && !string.IsNullOrEmpty(Session.SessionInfo.UserData.Token))
                {
                    await Session.SessionInfo.UpdateUserData();
                }

                if (Session.SessionInfo.UserData == null || string.IsNullOrEmpty(Session.SessionInfo.UserData.Token))
                {
                    await Session.SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData(UserData.DefaultUser.Login, UserData.DefaultUser.Password));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
            }
        }

        // Connectivity is checked again, and the download runs whether or not authorization
        // succeeded.
        if (InternetActivityIndicator.IsConnectedToInternet(ref state))
        {
            try
            {
                // Progress goes to the loading text. Warnings are numbered from one: for warnings
                // "a" and "b" the dialog lists "1. :a" and "2. :b" under the user's login.
                DownloadInfoFromServer.onProgress = SetTextInfo;
                DownloadInfoFromServer.onErrorMessage = strings =>
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("User: " + Session.SessionInfo.UserData.Login);
                    sb.AppendLine("Warnings: ");
                    int counter = 0;
                    foreach (var s in strings)
                    {
                        sb.AppendLine($"{counter + 1}. :" + s);
                        counter++;
                    }
                    _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(sb.ToString(), true);
                };
                await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();

            }
            catch (TokenNotFoundException e)
            {
                Debug.LogException(e);
                await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
            }
            catch (NetworkException e)
            {
                Debug.LogException(e);
                await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync("Ошибка: Отсутствует интернет подключение", true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
            }
        }

        // The result depends only on DataContainer, so with no connection, data read from disk
        // that is still viable gives true.
        return !DataContainer.DataIsNotViable();
    }

    /// <summary>
    /// The loading window is shown first so SetTextInfo can find its Text. Session and data are
    /// read from disk before the server update, and the session is read again afterwards so
    /// ShowFirstWindow sees the on-disk state after the update.
    /// </summary>
    private async UniTask InitAsync()
    {
        ShowWindow(UIWindow.LoadSofaWindow);
        SetTextInfo("Чтение сохраненных данных");

        await Session.SessionInfo.LoadSavedDataFromDiscAsync();
        await DataContainer.ReadAllDataFromDisk();

        if (!await UpdateLocalDataFromServer())
        {
            // Loads the fallback scene and skips ShowFirstWindow, so Initialized stays false.
            SceneManager.LoadScene(_sceneLoadIfErrorDB.SceneName);
            return;
        }

        await Session.SessionInfo.LoadSavedDataFromDiscAsync();

        await ShowFirstWindow();
    }

    public async UniTask ShowFirstWindow()
    {
        // Contains no await, so it completes synchronously.
        SetTextInfo("Загрузка проектов");

        foreach (UIAbstractWindow window in _preloadedWindows)
        {
            ShowWindow(window);
        }

        // Menu and message windows are cached only if they are among the preloaded windows;
        // otherwise the message window is created later through the MessageWindow property.
        if (_allWindows.ContainsKey(UIWindow.MenuWindow))
            _menuWindow = (UIMenuWindow) _allWindows[UIWindow.MenuWindow];
        if (_allWindows.ContainsKey(UIWindow.MessageWindow))
            _messageWindow = (UIMessageWindow) _allWindows[UIWindow.MessageWindow];

        // The start window becomes active with an empty history, so Back from it only hides it.
        ShowWindow(_startWindow, true);

        // The title overload of HideWindow ignores titles that are not registered.
        HideWindow(UIWindow.MainWindow);
        HideWindow(UIWindow.LoadSofaWindow);
        Initialized = true;
    }

    /// <summary>
    /// Shows the loading window, stores the project, then makes ProjectWindow active; the old
    /// active window is pushed onto the history and hidden.
    /// </summary>
    public async UniTask SelectProject(ProjectData project)
    {
        ShowWindow(UIWindow.LoadSofaWindow);
        Session.SessionInfo.CurrentProject = project;
        ShowWindow(UIWindow.ProjectWindow, true, true);
    }

    private static async UniTask<NetworkReply<ProductGetAllResponse>> GetAllProductsFromServerByProductId(int categoryId)
    {
        ProductListParam param = new ProductListParam() {size = int.MaxValue, categoryId = categoryId};

        return await PelraTro.SelteVelCore.API.NetworkSenderV2.SendAsync(ClientApiV2.Get.products_list, param, null);
    }

    private async UniTask<DateTime> GetHistoryFromServer()
    {
        var reply = await NetworkSenderV1.SendAsync<NoParams, HistoryChange>(ClientApi.Get.history_last, null);
        if (!reply.HasError)
        {
            Debug.Log($"history date: \"{reply.data.Date.Date} local date: \"{reply.data.Date:yyyy-MM-dd HH:mm:ss}\"");
            return reply.data.Date;
        }
        return DateTime.Now;
    }

    IEnumerator checkConnectionLoop(bool restartScene = true)
    {
        bool isContinue = true;
        int state = 0;
        while (!InternetActivityIndicator.IsConnectedToInternet(ref state))
        {
            Text text = _allWindows.ContainsKey(UIWindow.LoadSofaWindow)
                ? (_allWindows[UIWindow.LoadSofaWindow] as UILoadSofaWindow)?.info
                : null;

            if (text != null)
            {
                text.text = "Подключение отсутствует";
            }

            isContinue = false;
            Instance.ActionShowMessage("Необходимо подключение к интернету.\nПовторить попытку?", () =>
            {
                if (restartScene)
                {
                    SceneManager.LoadScene(1, LoadSceneMode.Single);
                }
                else
                {
                    isContinue = true;
                }
            }, () =>
            {
                SceneManager.LoadScene(0, LoadSceneMode.Single);
            }, true, "Да", "Нет");

            while (!isContinue)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    #region Stage 1

    /// <summary>
    /// Unlike the title overload, this one never touches the history stack or PreviousWindow and
    /// never hides the previous active window. It also has no already-shown early return.
    /// </summary>
    public void ShowWindow(UIAbstractWindow window, bool isSetAsActive = false)
    {
        if (!_allWindows.ContainsValue(window))
        {
            window = Instantiate(window, _windowsContainer);
            window.transform.localScale = Vector3.one;

            window.Init(this);
            _allWindows.Add(window.WindowTitle, window);
        }
        else
        {
            window.gameObject.SetActive(true);
        }

        window.ShowWindow();

        if (isSetAsActive)
        {
            _activeWindow = window;
        }

        OrderWindows(window);
    }

    /// <summary>
    /// Replaces the history. Titles are pushed in argument order, so for (A, B) B ends on top and
    /// becomes PreviousWindow. Unregistered titles push null, which Back skips. With no arguments
    /// the stack is cleared and PreviousWindow is left unchanged.
    /// </summary>
    public void SetStackWindows(params UIWindow[] windows)
    {
        _previousWindows.Clear();
        foreach (var window in windows)
        {
            UIAbstractWindow actWindow = DictExtensions.GetValueOrDefault(_allWindows, window);
            _previousWindows.Push(actWindow);
            PreviousWindow = window;
        }
    }

    /// <summary>
    /// A Stack enumerates from top to bottom, so Reverse walks bottom to top and pushing rebuilds
    /// the original order without the removed title. Example: bottom A, B, top C; removing B gives
    /// A, then C on top.
    /// </summary>
    public void RemoveWindowFromStack(UIWindow window)
    {
        if (_previousWindows != null && _previousWindows.Count > 0)
        {
            var newStack = new Stack<UIAbstractWindow>();
            foreach (var w in _previousWindows.Reverse())
            {
                if (w.WindowTitle != window)
                {
                    newStack.Push(w);
                }
            }

            _previousWindows = newStack;
            if (_previousWindows.Count > 0)
            {
                PreviousWindow = _previousWindows.Peek().WindowTitle;
            }
        }
    }


    /// <summary>
    /// Show window. If there are two windows one of them will hide automatically with animation.
    /// </summary>
    /// <param name="windowTitle"></param>
    /// <param name="isSetAsActive"></param>
    /// <param name="isHidePrevious"> Deactivate old active window </param>
    public void ShowWindow(UIWindow? windowTitle, bool isSetAsActive = false, bool isHidePrevious = false)
    {
        if (IsWindowShown(windowTitle))
            return;

        UIAbstractWindow window = null;
        if (!_allWindows.ContainsKey(windowTitle))
        {
            // The prefab is loaded from Resources at "UIWindows/" plus the enum name, and the
            // instance is renamed to that title.
            window = Instantiate(Resources.Load<UIAbstractWindow>("UIWindows/" + windowTitle),
                _windowsContainer);
            window.transform.localScale = Vector3.one;
            window.name = windowTitle.ToString();
            window.Init(this);
            _allWindows.Add(window.WindowTitle, window);
        }
        else
        {
            window = _allWindows[windowTitle];
            window.gameObject.SetActive(true);
        }

        // The old active window goes on the history only when the new window will become active.
        if (isSetAsActive && (_activeWindow != null))
        {
            _previousWindows.Push(_activeWindow);
        }

        if ((_activeWindow != null) && _previousWindows.Count > 0)
        {
            PreviousWindow = _previousWindows.Peek()?.WindowTitle;
        }

        // Hides the window that was active before this call, since _activeWindow is replaced only
        // further down.
        if (isHidePrevious)
        {
            HideWindow(_activeWindow);
        }

        window.ShowWindow();

        if (isSetAsActive)
        {
            _activeWindow = window;
        }

        // Change order of windows
        OrderWindows(window);
    }

    /// <summary>
    /// Windows are sorted by displayOrderPriority, with the shown window counted one higher, then
    /// each is moved to last sibling in turn so the last one draws on top. Example: A=0, B=1, shown
    /// C=1 counts as 2, giving the order A, B, C with C on top. List.Sort is unstable, so windows
    /// with equal priority may swap.
    /// </summary>
    private void OrderWindows(UIAbstractWindow showedWindow = null)
    {
        var windows = _allWindows.Values.ToList();

        if (showedWindow != null)
        {
            windows.Sort((a, b) =>
                (a == showedWindow ? a.displayOrderPriority + 1 : a.displayOrderPriority).CompareTo(b == showedWindow ? b.displayOrderPriority + 1 : b.displayOrderPriority));
        }
        else
        {
            windows.Sort((a, b) =>
                a.displayOrderPriority.CompareTo(b.displayOrderPriority));
        }


        windows.ForEach(w => { w.transform.SetAsLastSibling(); });
    }

    private void HideWindow(UIAbstractWindow window)
    {
        window.HideWindow();
    }


    /// <summary>
    /// Returns null for an unregistered title; the generic overload also returns null when the
    /// instance is not of type T.
    /// </summary>
    public UIAbstractWindow GetWindow(UIWindow? windowTitle)
    {
        if (!_allWindows.ContainsKey(windowTitle))
        {
            return null;
        }

        return _allWindows[windowTitle];
    }

    public T GetWindow<T>(UIWindow? windowTitle) where T : UIAbstractWindow
    {
        if (!_allWindows.ContainsKey(windowTitle))
        {
            return null;
        }

        return _allWindows[windowTitle] as T;
    }


    public void HideWindow(UIWindow? windowTitle)
    {
        if (_allWindows.ContainsKey(windowTitle))
            _allWindows[windowTitle].HideWindow();
    }

    /// <summary>
    /// Checks only activeSelf; a side panel animated out of view can still count as shown (see
    /// GetPanelVisibility).
    /// </summary>
    public bool IsWindowShown(UIWindow? windowTitle)
    {
        if (!_allWindows.ContainsKey(windowTitle))
        {
            return false;
        }

        if (!_allWindows[windowTitle].gameObject.activeSelf)
        {
            return false;
        }

        return true;
    }

    // if no window returns false
    public bool GetPanelVisibility(UIWindow? windowTitle)
    {
        // Also false when the window does not implement IWindowAnimation.
        if (!_allWindows.ContainsKey(windowTitle))
        {
            return false;
        }

        return _allWindows[windowTitle] is IWindowAnimation &&
               ((IWindowAnimation) _allWindows[windowTitle]).GetPanelVisibility();
    }

    /// <summary>
    /// Needs an active window. The hide happens before OnPressBack decides whether to restore
    /// history. Null entries are popped and discarded. The restored window is shown through the
    /// prefab overload, which pushes nothing, so each Back shrinks the history. With an empty stack
    /// the active window is only hidden and stays referenced.
    /// </summary>
    public void Back()
    {
        _activeWindow.HideWindow();
        if (_activeWindow.OnPressBack())
        {
            while (_previousWindows.Any())
            {
                var window = _previousWindows.Pop();
                if (window == null) continue;

                ShowWindow(window, true);
                window.OnAfterShowWindow();
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing before ShowFirstWindow has cached the menu window.
    /// </summary>
    public void ShowUiElements(UiElementsEnum elementsEnum)
    {
        if (_menuWindow == null)
        {
            return;
        }

        _menuWindow.ShowUiElements(elementsEnum);
    }

    #endregion

    #region Actions

    public void ActionSelectFabricTab()
    {
        _menuWindow?.SelectFabricTab();
    }

    public void ActionSelectSofaTab()
    {
        _menuWindow?.SelectSofaTab();
    }

    /// <summary>
    /// Only windows that are active and implement IWindowAnimation, found by interface name, are
    /// hidden.
    /// </summary>
    public void ActionHideSidePanels()
    {
        foreach (var window in _allWindows)
        {
            if (window.Value.gameObject.activeSelf &&
                window.Value.GetType().GetInterface("IWindowAnimation") != null)
            {
                (window.Value as IWindowAnimation).SetVisibility(false);
            }
        }
    }

    /// <summary>
    /// Toggles regardless of whether the window's object is active; unregistered titles are
    /// ignored.
    /// </summary>
    public void ActionSwitchSidePanel(UIWindow? windowTitle)
    {
        if (!_allWindows.ContainsKey(windowTitle))
        {
            return;
        }

        if (_allWindows[windowTitle].GetType().GetInterface("IWindowAnimation") != null)
        {
            (_allWindows[windowTitle] as IWindowAnimation).SwitchVisibility();
        }
    }
    public void ActionSetSidePanel(UIWindow? windowTitle, bool state = true)
    {
        if (!_allWindows.ContainsKey(windowTitle))
        {
            return;
        }

        if (_allWindows[windowTitle].GetType().GetInterface("IWindowAnimation") != null)
        {
            (_allWindows[windowTitle] as IWindowAnimation).SetVisibility(state);
        }
    }

    /// <summary>
    /// The MainWindow entry is cast to UIDownPanelWindow; an unregistered MainWindow is ignored.
    /// </summary>
    public void ActionSetShownedTabs(UIDownPanelWindow.ShownTabs tabs)
    {
        if (!_allWindows.ContainsKey(UIWindow.MainWindow))
        {
            return;
        }

        ((UIDownPanelWindow) _allWindows[UIWindow.MainWindow]).SetShowedTabs(tabs);
    }

    /// <summary>
    /// Sofa items are cleared before the delayed switch starts, and the method returns without
    /// waiting for the switch.
    /// </summary>
    public void ActionSwitchDownPanelDelay(UIDownPanelWindow.ActiveTab tabs, float delay = 0f)
    {
        var downPanel = (UIDownPanelWindow) GetWindow(UIWindow.MainWindow);

        if(downPanel)
        {
            downPanel.DeleteAllSofaItems();
            downPanel.SwitchToTabDelayAsync(tabs, delay);
        }
    }

    /// <summary>
    /// Requires FullItemWindow to be registered; otherwise the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public void ActionSetCollection(CollectionEntry abstractCollection)
    {
        ((UIFullItemWindow) _allWindows[UIWindow.FullItemWindow]).SetCollection(abstractCollection, null);
    }

    /// <summary>
    /// Requires MainWindow to be registered, as a UIDownPanelWindow.
    /// </summary>
    public void UpdateFabricSofaVariants()
    {
        ((UIDownPanelWindow) _allWindows[UIWindow.MainWindow]).UpdateFabricSofaVariants();
    }

    /// <summary>
    /// Requires FullItemWindow to be registered.
    /// </summary>
    public void ActionSetFabricValue(FabricEntry fabric)
    {
        ((UIFullItemWindow) _allWindows[UIWindow.FullItemWindow]).SetFabricValues(fabric);
    }

    /// <summary>
    /// Does nothing until MainWindow is registered, and then only if the given title is registered
    /// too.
    /// </summary>
    public void ActionUnselectAllTabsForWindow(UIWindow? windowTitle)
    {
        if (!_allWindows.ContainsKey(UIWindow.MainWindow))
        {
            return;
        }

        if (_allWindows.ContainsKey(windowTitle))
        {
            _allWindows[windowTitle].UnselectAllTabs();
        }
    }
    
    /// <summary>
    /// Builds up to two sections: the no-internet text for a network error, then the server header
    /// and JSON, separated by a line break when both appear. If neither applies, it returns an
    /// empty string.
    /// </summary>
    public string CreateErrorReplyMessage(ErrorNetworkReply errorReply)
    {
        StringBuilder sb = new StringBuilder();
        if (errorReply.IsNetworkError)
        {
            sb.Append("Ошибка:\nОтсутствует интернет подключение");
            Debug.LogError(errorReply.WebError);
        }

        if (!string.IsNullOrEmpty(errorReply.ServerErrorJson))
        {
            if (sb.Length > 0)
                sb.AppendLine();

            sb.Append("Ошибка сервера:\n");
            sb.Append(errorReply.ServerErrorJson);
        }

        return sb.ToString();
    }
    
    
    /// <summary>
    /// Shown with a single close button and no callbacks; the empty second label and the false flag
    /// are passed for the second button.
    /// </summary>
    public void ShowErrorReplyMessage(ErrorNetworkReply errorReply)
    {
        MessageWindow.ShowMessage(CreateErrorReplyMessage(errorReply),
            "Закрыть", "",
            null, null, false);
        
        
    }

    /// <summary>
    /// Defaults give a two-button yes/no dialog; action runs on the affirmative button and
    /// cancelAction on the negative one.
    /// </summary>
    public void ActionShowMessage(string message, UnityAction action, UnityAction cancelAction = null,
        bool isShowNoButton = true, string affirmative = "Да", string negative = "Нет")
    {
        MessageWindow.ShowMessage(message, affirmative, negative, action, cancelAction, isShowNoButton);
    }

    /// <summary>
    /// Same as ActionShowMessage, but passes endToken on to the message window.
    /// </summary>
    public void ActionShowLongMessage(string message, UnityAction action, UIMessageWindow.EndToken endToken,
        UnityAction cancelAction = null,
        bool isShowNoButton = true, string affirmative = "Да", string negative = "Нет")
    {
        MessageWindow.ShowMessage(message, affirmative, negative, action, cancelAction, endToken, isShowNoButton);
    }

    /// <summary>
    /// Applies filters only to the windows that are shown. The fabric side panel gates filtering of
    /// the fabric list and of the down panel. The sofa list gets the criteria returned by the sofa
    /// side panel, and the project list gets an empty FilterSofaStats. The search title comes from
    /// the MenuWindow entry, which must be registered.
    /// </summary>
    public void ActionFilterContent()
    {
        if (IsWindowShown(UIWindow.SideWindow))
        {
            ((UIFilterSideWindow) _allWindows[UIWindow.SideWindow]).FilterItems();

            if (IsWindowShown(UIWindow.FabricWindow))
            {
                ((UIFabricWindow) _allWindows[UIWindow.FabricWindow]).FilterItems((_allWindows[UIWindow.MenuWindow] as UIMenuWindow)?.GetSearchTitle());
            }

            if (IsWindowShown(UIWindow.SofaInfoWindow))
            {
                ((UIDownPanelWindow) _allWindows[UIWindow.MainWindow]).FilterItems();
            }
        }

        if (IsWindowShown(UIWindow.SideWindowSofa))
        {
            ((UISofaWindow) _allWindows[UIWindow.SofaWindow]).FilterItems(
                (_allWindows[UIWindow.MenuWindow] as UIMenuWindow)?.GetSearchTitle(),
               ((UIFilterSofaWindow) _allWindows[UIWindow.SideWindowSofa]).FilterItems());
        }

        if (IsWindowShown(UIWindow.ListProject))
        {
            ((UiProjectsListWindow)_allWindows[UIWindow.ListProject]).FilterItems(
                (_allWindows[UIWindow.MenuWindow] as UIMenuWindow)?.GetSearchTitle(), new FilterSofaStats());
        }
    }

    /// <summary>
    /// Every one of these windows that is registered is updated, whether shown or not.
    /// </summary>
    public void ActionExpandContainer(bool expansion)
    {
        Debug.Log($"ActionExpandContainer (expansion: {expansion})");


        if (_allWindows.ContainsKey(UIWindow.SideWindow))
        {
            ((UIFilterSideWindow) _allWindows[UIWindow.SideWindow]).ExpandContainer(expansion);
        }

        if (_allWindows.ContainsKey(UIWindow.SofaInfoWindow))
        {
            ((UISofaInfoWindow) _allWindows[UIWindow.SofaInfoWindow]).ExpandContainer(expansion);
        }

        if (_allWindows.ContainsKey(UIWindow.FabricWindow))
        {
            ((UIFabricWindow) _allWindows[UIWindow.FabricWindow]).ExpandContainer(expansion);
        }

        if (_allWindows.ContainsKey(UIWindow.SofaWindow))
        {
            ((UIListItemsWindow) _allWindows[UIWindow.SofaWindow]).ExpandContainer(expansion);
        }
        
        if (_allWindows.ContainsKey(UIWindow.ListProject))
        {
            ((UIListItemsWindow)_allWindows[UIWindow.ListProject]).ExpandContainer(expansion);
        }

        if (_allWindows.ContainsKey(UIWindow.Description))
        {
            ((UIDescriptionProductWindow) _allWindows[UIWindow.Description]).ExpandContainer(expansion);
        }
    }

    /// <summary>
    /// The search title and the session fabric filter are always cleared; the filter windows are
    /// reset only while shown.
    /// </summary>
    public void ActionClearFilter()
    {
        _menuWindow?.ClearSearchTitle();
        Session.SessionInfo.CurrentFabricFilter.Clear();
        if (_allWindows.ContainsKey(UIWindow.SideWindow) && IsWindowShown(UIWindow.SideWindow))
        {
            ((UIFilterSideWindow) _allWindows[UIWindow.SideWindow]).ClearFilters();
        }

        if (_allWindows.ContainsKey(UIWindow.SideWindowSofa) && IsWindowShown(UIWindow.SideWindowSofa))
        {
            ((UIFilterSofaWindow) _allWindows[UIWindow.SideWindowSofa]).ClearFilters();
        }
    }

    /// <summary>
    /// ItemCounter becomes active, hiding the previous window. If it was already shown, ShowWindow
    /// returns early but the item screen is still loaded for the id.
    /// </summary>
    public void ActionShowLoadItemScreen(int id)
    {
        ShowWindow(UIWindow.ItemCounter, true, true);

        if (_allWindows.ContainsKey(UIWindow.ItemCounter) && IsWindowShown(UIWindow.ItemCounter))
        {
            ((UILoadItemWindow)_allWindows[UIWindow.ItemCounter]).ShowLoadItemScreen(id);
        }
    }

    /// <summary>
    /// Application.Quit has no effect in the Unity editor.
    /// </summary>
    public static void ActionCloseApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// The tab is switched only while MainWindow is registered and shown.
    /// </summary>
    public void ActionDownPanelSwitchToTab(UIDownPanelWindow.ActiveTab tab)
    {
        if (_allWindows.ContainsKey(UIWindow.MainWindow) && IsWindowShown(UIWindow.MainWindow))
        {
            ((UIDownPanelWindow) _allWindows[UIWindow.MainWindow]).SwitchToTab(tab);
        }
    }

    #endregion

    #region public

    /// <summary>
    /// Does nothing before the menu window is cached.
    /// </summary>
    public void ShowButtonInfo(SofaEntry sofa)
    {
        if (_menuWindow != null)
        {
            _menuWindow.ShowButtonInfo(true, sofa);
        }
    }

    public void HideButtonInfo()
    {
        if (_menuWindow != null)
        {
            _menuWindow.ShowButtonInfo(false, null);
        }
    }
    
    /// <summary>
    /// Does nothing unless Description is registered as a UIDescriptionProductWindow.
    /// </summary>
    public void SetVisibleHideSofaDescriptionPanel()
    {
        if ((GetWindow(UIWindow.Description) as UIDescriptionProductWindow) != null)
        {
            (GetWindow(UIWindow.Description) as UIDescriptionProductWindow).ShowHideWindow(false);
        }
    }

    
    /// <summary>
    /// Does nothing unless MenuWindow is registered as a UIMenuWindow.
    /// </summary>
    public void ActionResetMenuToggles()
    {
        if ((GetWindow(UIWindow.MenuWindow) as UIMenuWindow) != null)
        {
            (GetWindow(UIWindow.MenuWindow) as UIMenuWindow).ResetToggles();
        }
    }
    #endregion
}
