/*
 * Drives the preloading screen by setting up labels and buttons, downloading the content listed in
 * DataContainer while moving a progress slider, and then loading the next scene in build order.
 * Start runs the whole sequence as a coroutine and yields to DownloadContent. The skip button, the
 * Escape key in Update and a failed internet check all set Session.SessionInfo.skipLoading, which
 * the download loops poll to stop early. If errorLoading is set after the download, Start stops
 * and the scene never changes.
 */
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PelraTro.SelteVelCore;

public class PreloadingController : MonoBehaviour
{
    public float MinimumMb = 300f;

    [SerializeField] 
    private Slider _sliderLoading;
    [SerializeField] 
    private Button _buttonSkip;
    [SerializeField] 
    private Button _buttonExit;
    [SerializeField] 
    private TextMeshProUGUI _textLoadingValue;
    [SerializeField] 
    private Text TextLoadingPath;
    [SerializeField] 
    private Text TextLoadingInformation;
    [SerializeField] 
    private Text progressInfo;

    IEnumerator Start()
    {
        DataContainer.UseCache = true;
        TextLoadingPath.text = "Путь загрузки файлов: " + Caching.defaultCache.path;
        TextLoadingInformation.text = "Запуск...".ToUpper();

        // The skip button is hidden when skipping is already requested, and also on the first
        // start.
        _buttonSkip.gameObject.SetActive(!Session.SessionInfo.skipLoading);

        if (Session.SessionInfo.IsThisFirstStart())
        {
            _buttonSkip.interactable = false;
            _buttonSkip.gameObject.SetActive(false);
        }

        _buttonSkip.onClick.AddListener(() =>
        {
            Session.SessionInfo.skipLoading = true;
            TextLoadingInformation.text = "Пропускаем загрузку контента";
            // A slider value of 111 is the end of the scale and shows as 100% in the label.
            _sliderLoading.value = 111;
        });
        var countInternetConnection = 0;
        // When offline, skipLoading is set before DownloadContent runs, so the sofa loop returns
        // at its first check and the skip button is disabled.
        if (!InternetActivityIndicator.IsConnectedToInternet(ref countInternetConnection))
        {
            Session.SessionInfo.skipLoading = true;
            _buttonSkip.interactable = !Session.SessionInfo.skipLoading;
            TextLoadingInformation.text = "Пропускаем загрузку контента";
            _sliderLoading.value = 111;
        }
        _buttonExit.onClick.AddListener(() =>
        {
            Application.Quit();
        });

        _sliderLoading.onValueChanged.AddListener((float value) =>
        {
            // The label subtracts 11 because the bar starts at 11. A value of 56.7 floors to 56
            // and shows 45%, and a value of 111 shows 100%.
            _textLoadingValue.text = Mathf.Clamp(Mathf.FloorToInt(value)-11, 0, 100)+"%";
        });


        yield return DownloadContent();

        if (Session.SessionInfo.errorLoading)
        {
            yield break;
        }

        yield return new WaitForSeconds(0.5f);

        yield return Session.SessionInfo.UnloadUnusedAssets();

        TextLoadingInformation.text = "Загружаем приложение...".ToUpper();

        Session.SessionInfo.CompleateLoading();
        // Loads the scene that follows this one in the build settings.
        yield return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex + 1);
        transform.parent.gameObject.SetActive(false);
    }

    IEnumerator DownloadContent()
    {
        yield return null;
        progressInfo.text = "Выполняется подготовка контента...";
        // Sofas, fabrics and collections take 30, 40 and 30 points of the bar, moving it from 11
        // to 111. With 3 shown sofas, each sofa adds 10.
        var stepBarLoad = 30f / DataContainer.Sofas.Values.Count(t => t.showOnAds);
        var currentSofa = 0;
        _sliderLoading.value = 11;
        Debug.Log("Downloading sofas");
        foreach (var sofaEntry in DataContainer.Sofas.Values.Where(t => t.showOnAds))
        {
            // Checked before each sofa, so a skip request ends the whole coroutine, including the
            // fabric and collection stages.
            if (Session.SessionInfo.skipLoading)
                yield break;
            Debug.Log($"Downloading sofa: {sofaEntry.name}");
            TextLoadingInformation.text = string.Format("Загрузка: {0} – {1}%", sofaEntry.name, (int)(sofaEntry.GetDownloadingProgress() * 100)).ToUpper();

            if (!Session.SessionInfo.skipLoading)
                currentSofa++;
            yield return sofaEntry.Load(
                (Sprite sofaTexture2D) => { }, ImageQuality.MQ);
            // The loaded object is not kept: the callback unloads the entry and destroys the
            // instance if one was created.
            yield return sofaEntry.LoadObject(sofaEntry.CacheAction, o =>
            {
                sofaEntry.Unload(true, false);
                if (o != null)
                    GameObject.Destroy(o);
            });
            _sliderLoading.value += stepBarLoad;
        }

        Debug.Log("Downloading fabrics");
        stepBarLoad = 40f / DataContainer.Fabrics.Count;
        foreach (var fabricEntry in DataContainer.Fabrics.Values)
        {
            _sliderLoading.value += stepBarLoad;
            Debug.Log($"Downloading fabric: {fabricEntry.name}");
        }

        Debug.Log("Downloading collections");
        var currentCollection = 0;
        stepBarLoad = 30f / DataContainer.Collections.Count;
        foreach (var collectionEntry in DataContainer.Collections.Values)
        {
            Debug.Log($"Downloading collection: {collectionEntry.name}");
            TextLoadingInformation.text = $"Загрузка: {collectionEntry.name}".ToUpper();
            // All four loads pass empty callbacks, so nothing is done with their results in this
            // coroutine.
            yield return collectionEntry.LoadTextures(()=>
            {

            });
            yield return collectionEntry.Load((Texture2D texture2D) =>
            {

            }, ImageQuality.MQ);
            yield return collectionEntry.Load((Texture2D texture2D) =>
            {

            }, ImageQuality.LQ);
            yield return collectionEntry.Load((Texture2D texture2D) =>
            {

            }, ImageQuality.FullSize);
            yield return collectionEntry.Load((Sprite sprite) =>
            {

            },ImageQuality.MQ);
            _sliderLoading.value += stepBarLoad;
            if (!Session.SessionInfo.skipLoading)
                currentCollection++;
            // Unlike the sofa loop, this loop checks the skip flag after an entry finishes, so the
            // current collection always completes.
            if (Session.SessionInfo.skipLoading)
                yield break;
        }
        _sliderLoading.value = 111;
        Session.SessionInfo.CompleateLoading();
        yield return Resources.UnloadUnusedAssets();
    }

    void Update()
    {
        // Escape only raises the flag, and the download stops at its next check.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Session.SessionInfo.skipLoading = true;
            TextLoadingInformation.text = "Пропускаем загрузку контента";
        }
    } 
}
