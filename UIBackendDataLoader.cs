/*
 * Drives a loading screen that either refreshes the local content store from the server or skips
 * to a later scene using cached data. Start launches StartAsync, which waits on a modal until the
 * user picks update or run. Update continues through DownloadData, which signs in, pulls server
 * data, then downloads textures and bundles for fabrics, collections and sofas in that order while
 * advancing a shared slider. Either skip method sets _loadingSkipped, which each loop checks per
 * entry. When loading ends without an error flag or skip, the main scene is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UniRx;
using Debug = UnityEngine.Debug;

public class UIBackendDataLoader : MonoBehaviour {
    [SerializeField] private Slider _sliderLoading;
    [SerializeField] private Button _buttonSkip;
    [SerializeField] private Button _buttonExit;
    [SerializeField] private TextMeshProUGUI _textLoadingValue;
    [SerializeField] private Text TextLoadingPath;
    [SerializeField] private Text TextLoadingInformation;
    [SerializeField] private Text progressInfo;
    [SerializeField] private GameObject _loadPanel;

    [SerializeField] private GameObject _modalPanel;
    [SerializeField] private Button _buttonModalUpdate;
    [SerializeField] private Button _buttonModalRun;

    [SerializeField] private InternetActivityIndicator _internetActivityIndicator;
    [SerializeField] private PelraTro.UiWindows.MessageWindow.MessageWindowSceneLoader _messageWindowSceneLoader;
    [SerializeField] private SceneReference _mainScene;

    /// <summary>
    /// Slider step per collection, 40 divided by the number of collections; the sofa loop reuses it
    /// too, so UpdateCollectionsFromServer must set it before UpdateSofasFromServer runs. For
    /// example, 8 collections give 5 per step.
    /// </summary>
    private float collectionsPercentage = 0.0f;
    /// <summary>
    /// Set by SkipLoading or SkipAllLoading; each download loop returns at its next entry once it
    /// is true, and StartAsync then does not load the main scene.
    /// </summary>
    private bool _loadingSkipped;

    /// <summary>
    /// Defaults to logging "message:progress" to the Unity console; callers may replace the
    /// delegate.
    /// </summary>
    public Action<string, float> LoadingStatus =
        (message, progress) => Debug.Log($"{message}:{progress}");

    /// <summary>
    /// Дата последнего обновления контента
    /// </summary>
    private DateTime lastServerVersion;
    
    /// <summary>
    /// Launches the async flow without awaiting it, since Start itself is synchronous.
    /// </summary>
    private void Start()
    {
        StartAsync();
    }

    /// <summary>
    /// progressInfo is optional in the scene; without it the progress text is dropped.
    /// </summary>
    private void UpdateInfo(string info)
    {
        if(progressInfo != null)
        {
            progressInfo.text = info;
        }
    } 

    private async void StartAsync()
    {
        // Shows the Unity cache directory so the user can see where downloaded files are stored.
        TextLoadingPath.text = $@"Путь загрузки файлов: {Caching.defaultCache.path}";
        
        TextLoadingInformation.text = "Запуск...".ToUpper();

        // The choice modal is shown first, and the progress panel stays hidden until the update
        // button is pressed.
        _modalPanel.SetActive(true);
        _loadPanel.SetActive(false);

        var IsContinueLoading = false;

        // While the modal is open, the update button follows live reachability reports from the
        // indicator.
        _internetActivityIndicator.OnInternetActivityChange += (state, isReachable) =>
        {
            _buttonModalUpdate.interactable = isReachable;
        };

        _buttonModalUpdate.onClick.AddListener(() =>
        {
            _modalPanel.SetActive(false);
            _loadPanel.SetActive(true);

            IsContinueLoading = true;
        });

        // Run leaves IsContinueLoading false and jumps two scenes ahead through SkipAllLoading, so
        // the wait below does not resume into the download path.
        _buttonModalRun.onClick.AddListener(() =>
        {
            IsContinueLoading = false;
            SkipAllLoading();
        });

        // Polls every 0.3 s while offline and the user has not chosen to update, keeping the
        // update button disabled meanwhile; flags is passed by reference on each check.
        var flags = 0;
        while (!InternetActivityIndicator.IsConnectedToInternet(ref flags) && !IsContinueLoading)
        {
            _buttonModalUpdate.interactable = false;
            await Awaiters.Seconds(0.3f);
        }

        // After polling ends, either online or with update pressed, the button reflects the
        // current connection state once more.
        _buttonModalUpdate.interactable = InternetActivityIndicator.IsConnectedToInternet(ref flags);

        // Waits until the update handler sets the flag; connectivity alone does not start the
        // download.
        await Awaiters.Until(() => IsContinueLoading);

        // Registered only after update was chosen, so the skip button on the load panel jumps one
        // scene ahead.
        _buttonSkip.onClick.AddListener(() =>
        {
            TextLoadingInformation.text = "Пропускаем загрузку контента";
            SkipLoading();
        });
        // If the connection is gone by now, content loading is skipped and cached data is used.
        if (!InternetActivityIndicator.IsConnectedToInternet(ref flags))
        {
            TextLoadingInformation.text = "Пропускаем загрузку контента";
            SkipLoading();
            return;
        }

        _buttonExit.onClick.AddListener(() => Application.Quit());

        _sliderLoading.onValueChanged.AddListener(value =>
        {
            // Slider values start at 11, so the label subtracts 11 and clamps to 0–100: a value of
            // 51 shows 40%, and 111, set on skip, shows 100%.
            _textLoadingValue.text = $"{Mathf.Clamp(Mathf.FloorToInt(value) - 11, 0, 100)}%"; 
        });
        

        await DownloadData();

        // errorLoading is read from the session; if it is set, or after a skip, the loader stays
        // in this scene.
        if (!Session.SessionInfo.errorLoading && !_loadingSkipped)
        {
            TextLoadingInformation.text = "Загружаем приложение...".ToUpper();
            await SceneManager.LoadSceneAsync(_mainScene.SceneName);
        }
    }

    /// <summary>
    /// Builds a numbered list headed by the current login, each line like "1. :text", and shows it
    /// without awaiting the window's closing.
    /// </summary>
    private void ShowWarnings(IEnumerable<string> strings)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("User: " + Session.SessionInfo.UserData.Login);
        sb.AppendLine("Warnings: ");
        var counter = 0;
        foreach(var item in strings)
        {
            sb.AppendLine($"{counter + 1}. :" + item);
            counter++;
        }

        _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(sb.ToString(), true);
    }

    /// <summary>
    /// Restores session and disk data, signs in with the default user if no token is stored,
    /// refreshes from the server, then downloads fabric, collection and sofa assets, and finally
    /// persists the data and the update time. Server errors are shown but do not stop the asset
    /// downloads.
    /// </summary>
    private async UniTask DownloadData()
    {
        await Session.SessionInfo.LoadSavedDataFromDiscAsync();

        await DataContainer.ReadAllDataFromDisk();

        // An empty or null token triggers a login with the default user's credentials; a
        // ClientException is logged and shown, and loading continues after the window closes.
        if (string.IsNullOrEmpty(Session.SessionInfo.UserData.Token))
        {
            var otherUserData = PelraTro.SelteVelCore.API.Data.UserData.DefaultUser;
            try
            {
                await Session.SessionInfo.FitUserDataExceptionAsync(new PelraTro.UiWindows.AuthorizationWindow.LoginPasswordData(
                    otherUserData.Login,
                    otherUserData.Password));
            }
            catch (ClientException e)
            {
                Debug.LogException(e);
                await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
            }
        }
        
        try
        {
            DownloadInfoFromServer.onProgress = UpdateInfo;
            // Formats server warnings the same way as ShowWarnings and shows them without
            // awaiting, so the download does not pause for the window.
            DownloadInfoFromServer.onErrorMessage = strings =>
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("User: " + Session.SessionInfo.UserData.Login);
                sb.AppendLine("Warnings: ");
                var counter = 0;
                foreach (var item in strings)
                {
                    sb.AppendLine($"{counter + 1}. :" + item);
                    counter++;
                }

                _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(sb.ToString(), true);
            };
            await DownloadInfoFromServer.UpdateDataFromServerErrorExceptionAsync();
            // Assigned only when the server refresh succeeds; otherwise the field keeps its
            // default DateTime when it is saved below.
            lastServerVersion = DateTime.UtcNow;
        }
        catch (TokenNotFoundException e) 
        {
            Debug.LogException(e);
            await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
        }
        catch (ClientException e)
        {
            Debug.LogException(e);
            await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(e.Message, true);
        }

        // Collections must run before sofas, because the sofa loop adds the collectionsPercentage
        // computed there.
        await UpdateFabricFromServer();
        await UpdateCollectionsFromServer();
        await UpdateSofasFromServer();

        UpdateInfo("Загрузка базы выполнена. Последние приготовления...");
        await new WaitForSeconds(1f);

        LoadingStatus.Invoke("Cache new data", 0.5f);
        // The cache is written after all asset loops, including when a loop returned early because
        // of a skip.
        await DataContainer.SaveAllDataToDisc();
        await Session.SessionInfo.SaveLastUpdateTimeAsync(lastServerVersion);

        UpdateInfo("Теперь все, точно все...");
        await Awaiters.NextFrame;
    }

    /// <summary>
    /// загрузка дивана в общую базу
    /// </summary>
    private async UniTask UpdateSofasFromServer()
    {
        // Only sofas with a bundle URL are processed; each loads its object with cache and unload
        // callbacks, then force-downloads its textures.
        UpdateInfo("Выполняется загрузка диванов...");
        var listSofas = new List<SofaEntry>();

        // Unused assets are released and a garbage collection is run before the sofa bundles start
        // loading.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        listSofas = DataContainer.Sofas.Values.ToList();
        
        var counter = 0;

        // пропуск диванов без bundle
        foreach (var sofaEntry in listSofas.Where(t => !string.IsNullOrEmpty(t.bundleDownloadUrl)))
        {
            // Checked at the top of each entry, so a skip takes effect only after the current
            // entry finishes.
            if (_loadingSkipped) return;
            var index = ++counter;
            if (DataContainer.Sofas.ContainsKey(sofaEntry.id))
            {
                DataContainer.Sofas[sofaEntry.id] = sofaEntry;
            }
            else
            {
                DataContainer.Sofas.Add(sofaEntry.id, sofaEntry);
            }

            void CacheAction(byte[] bytes, string path) => sofaEntry.CacheAction(bytes, path);
            // Passed to LoadObject: unloads the entry's data and destroys the given object when
            // one is supplied.
            void Unload(GameObject o)
            {
                sofaEntry.Unload(true, false);
                if (o != null)
                {
                    Destroy(o);
                }
            }

            int loaedTexturesCount = 0;
            int AllTexturesCount = sofaEntry.texturesStorage.Keys.Count;

            // Holding the right arrow key as an entry starts skips its object and texture
            // downloads, but the slider still advances.
            var shift = Input.GetKey(KeyCode.RightArrow);
            if (!shift)
            {
                UpdateInfo($"Выполняется загрузка диванов... [ {index:D3} / {listSofas.Count:D3} ] 001%\n{sofaEntry.name}");
                await sofaEntry.LoadObject(CacheAction, Unload);

                foreach (var textures in sofaEntry.texturesStorage)
                {
                    if (AllTexturesCount > 1)
                    {
                        // Sofa percentages run from 80 to 100 across textures: with 2 of 4
                        // textures done, 2/4*20+80 = 90, shown as "090%". They appear only when
                        // there is more than one texture.
                        UpdateInfo(
                            $"Выполняется загрузка диванов... [ {index:D3} / {listSofas.Count:D3} ] {(int) ((float) loaedTexturesCount / AllTexturesCount * 20) + 80:D3}%\n{sofaEntry.name}");
                        await new WaitForSeconds(0.016f);
                    }

                    await textures.Value.DownloadTexture(TextureStorage.DownloadForceType.FORCE);
                    loaedTexturesCount++;
                }
            }

            _sliderLoading.value += collectionsPercentage;
            UpdateInfo($"Выполняется загрузка диванов... [ {index:D3} / {listSofas.Count:D3} ]{(AllTexturesCount > 1 ? " 100%" : "")}\n{sofaEntry.name}");
            await new WaitForSeconds(0.016f); // задержка нужна чтобы не было зависания ui
        }
    }

    /// <summary>
    /// загрузка коллекций, которую запрашивали у бэка по весам из файлов, в общую базу
    /// </summary>
    private async UniTask UpdateCollectionsFromServer()
    {
        var listCollections = new List<CollectionEntry>();

        UpdateInfo("Выполняется загрузка коллекций...");
        listCollections = DataContainer.Collections.Values.ToList();

        collectionsPercentage =
            40f / listCollections.Count; // подсчёт процента от 80% бара, который дозалился из коллекций

        int counter = 0;

        // Entries with an empty id are skipped and do not advance the counter or the slider.
        foreach (var collectionEntry in listCollections.Where(t => !string.IsNullOrEmpty(t.id)))
        {
            if (_loadingSkipped) return;
            var index = ++counter;
            // обновляем значения лежащие в кэше (потому что могли уже быть загружены данные до обновления) 
            if (DataContainer.Collections.ContainsKey(collectionEntry.id))
            {
                DataContainer.Collections[collectionEntry.id] = collectionEntry;
            }
            else
            {
                DataContainer.Collections.Add(collectionEntry.id, collectionEntry);
            }


            // Texture loading is started with an empty callback and not awaited; the loop below
            // then force-downloads each texture in turn.
            collectionEntry.LoadTextures(() => {});

            // прогресс счётчик
            int loaedTexturesCount = 0;
            int AllTexturesCount = collectionEntry.texturesStorage.Keys.Count;

            var shift = Input.GetKey(KeyCode.RightArrow);
            if (!shift)
            {
                foreach (var textures in collectionEntry.texturesStorage)
                {
                    if (AllTexturesCount > 1)
                    {
                        // The percentage is textures done over total times 100, so 1 of 4 gives
                        // 25, shown as "025%"; the 16 ms wait lets the UI redraw between textures.
                        UpdateInfo(
                            $"Выполняется загрузка коллекций... [ {index:D3} / {listCollections.Count:D3} ] {((int) ((float) loaedTexturesCount / AllTexturesCount * 100)):D3}%\n{collectionEntry.name}");
                        await new WaitForSeconds(0.016f); // задержка нужна чтобы не было зависания ui
                    }

                    await textures.Value.DownloadTexture(TextureStorage.DownloadForceType.FORCE);
                    loaedTexturesCount++;
                }
            }

            _sliderLoading.value += collectionsPercentage;
            UpdateInfo($"Выполняется загрузка коллекций... [ {index:D3} / {listCollections.Count:D3} ]{(AllTexturesCount > 1 ? " 100%" : "")}\n{collectionEntry.name}");
            await new WaitForSeconds(0.016f); // задержка нужна чтобы не было зависания ui
        }
    }

    /// <summary>
    /// загрузка тканей в базу
    /// </summary>
    private async UniTask UpdateFabricFromServer()
    {
        // Resets the slider to 11, the zero point of the percent label, before fabrics begin.
        _sliderLoading.value = 11f;
        float fabricPercentage = 0.0f;

        UpdateInfo("Выполняется загрузка тканей...");
        var listFabrics = new List<FabricEntry>();
        listFabrics = DataContainer.Fabrics.Values.ToList();

        // Divided by the count of all fabrics, while only fabrics with an id and at least one
        // texture step the slider. If 4 fabrics all have textures, each adds 10 and the slider
        // moves from 11 to 51.
        fabricPercentage = 40f / (listFabrics.Count); // подсчёт процента от 80% бара, который дозалился из тканей

        FabricEntry[] fabricsWithTextures =
            listFabrics.Where(t => !string.IsNullOrEmpty(t.id) && t.texturesStorage.Count > 0).ToArray();
        for (int i = 0; i < fabricsWithTextures.Length; i++)
        {
            if (_loadingSkipped) return;
            var fabricEntry = fabricsWithTextures[i];
            // Unlike the collection and sofa loops, the index shown here is zero-based.
            var index = i;
            // перезаписываем ткани в общей базе, если такие определённые объекты уже есть, но избегаем дубликатов
            if (DataContainer.Fabrics.ContainsKey(fabricEntry.id))
            {
                DataContainer.Fabrics[fabricEntry.id] = fabricEntry;
            }
            else
            {
                DataContainer.Fabrics.Add(fabricEntry.id, fabricEntry);
            }

            // прогресс-счётчик
            int loaedTexturesCount = 0;
            int AllTexturesCount = fabricEntry.texturesStorage.Keys.Count;

            var shift = Input.GetKey(KeyCode.RightArrow);
            if (!shift)
            {
                foreach (var textures in fabricEntry.texturesStorage)
                {
                    if (AllTexturesCount > 1)
                    {
                        UpdateInfo(
                            $"Выполняется загрузка тканей... [ {index:D3} / {listFabrics.Count:D3} ] {((int) ((float) loaedTexturesCount / AllTexturesCount * 100)):D3}%\n{fabricEntry.name}");
                        await new WaitForSeconds(0.016f); // задержка нужна чтобы не было зависания ui
                    }

                    await textures.Value.DownloadTexture(TextureStorage.DownloadForceType.FORCE);
                    loaedTexturesCount++;
                }
            }

            _sliderLoading.value += fabricPercentage;
            UpdateInfo($"Выполняется загрузка тканей... [ {index:D3} / {listFabrics.Count:D3} ]{(AllTexturesCount > 1 ? " 100%" : "")}\n{fabricEntry.name}");
            await new WaitForSeconds(0.016f); // задержка нужна чтобы не было зависания ui
        }
    }

    /// <summary>
    /// Marks the session and data container to use cached data, fills the slider to 111 (shown as
    /// 100%), and loads the next scene in build order.
    /// </summary>
    private void SkipLoading()
    {
        _loadingSkipped = true;
        DataContainer.UseCache = true;
        Session.SessionInfo.skipLoading = true;

        _sliderLoading.value = 111;

        StopAllCoroutines();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    /// <summary>
    /// Same as SkipLoading, but loads the scene two positions ahead in build order.
    /// </summary>
    private void SkipAllLoading()
    {
        _loadingSkipped = true;
        DataContainer.UseCache = true;
        Session.SessionInfo.skipLoading = true;

        _sliderLoading.value = 111;

        StopAllCoroutines();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 2);
    }
}
