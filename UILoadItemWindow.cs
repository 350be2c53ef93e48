/*
 * Lets the user choose a CSV database file and a source, either a local folder or a typed URL,
 * then runs an upload job and shows its progress log. Init wires every button and input, and each
 * change in selection calls LoadingItemsCheck, which keeps the load button enabled only while a
 * file and a source are set. ShowLoadItemScreen sets the item id that LoadItem later switches on.
 * LoadItem is a coroutine that moves to the loading panel and waits on the UploadFabrics task,
 * then resets the session and flushes DataContainer. The stop button reaches the running job
 * through the shared _uploadTool field.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Assets.Scripts.Utility;
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using Crosstales.FB;
using SDK.Tools.AssetBundleLoader;
using Session;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Path = System.IO.Path;
using PelraTro.SelteVelCore;

public class UILoadItemWindow : UIAbstractWindow
{
    [Header("Panels")] [SerializeField] private GameObject _selectPanel;
    [SerializeField] private GameObject _loadingPanel;

    [Header("UI")] [SerializeField] private Image _itemIcon;
    [SerializeField] private Text _textTitle;
    [SerializeField] private Text _textFolder;
    [SerializeField] private Button _buttonShowFormat;
    [SerializeField] private Button _buttonSelectFile;
    [SerializeField] private Button _buttonSelectFolder;
    [SerializeField] private Text _textSelectFile;
    [SerializeField] private Text _textSelectFolder;
    [SerializeField] private Text loadingInfo;
    [SerializeField] private Button _loadButton;
    [SerializeField] private GameObject _errorButtonContainer;

    [SerializeField] private UiLogLines _logLines;
    [SerializeField] private Color _colorNormalLine;
    [SerializeField] private Color _colorWarningLine;
    [SerializeField] private Toggle _toggleLocalFolder;

    [SerializeField] public Toggle _toggleYandexDisk;

    [SerializeField] private Toggle _toggleLForceUpdate;

    /// <summary>
    /// Index into DatabaseUI.Instance.loadingStats and the case key for ShowLoadItemScreen and
    /// LoadItem; it stays 0 until ShowLoadItemScreen sets it.
    /// </summary>
    private int _id;
    /// <summary>
    /// Null until a file is picked, and reset to the dialog's result each time, so cancelling the
    /// dialog disables loading again.
    /// </summary>
    private string _selectedFilePath;

    private string _selectedFolderPath;

    [SerializeField] private TMP_InputField _yandexDiskUrlInput;
    /// <summary>
    /// Paths longer than this are shown as their first half, "...", then their last half, each half
    /// being pathMaxLength / 2 characters; with 36 the label is 18 + 3 + 18 = 39 characters.
    /// </summary>
    public int pathMaxLength = 36;

    [SerializeField] private Transform _loadingInProcess;
    [SerializeField] private Button _stopUploadingButton;
    [SerializeField] private Button _exitButton;
    [SerializeField] private SceneReference loginScene = default;

    /// <summary>
    /// A new tool is made for each upload; the field keeps it so the stop button can reach it, and
    /// it is null before the first upload.
    /// </summary>
    private CollectionUploadTool _uploadTool;

    public override int displayOrderPriority => 250;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        _selectPanel.SetActive(true);
        _loadingPanel.SetActive(false);

        _buttonSelectFolder.onClick.AddListener(SelectFolder);
        _buttonSelectFile.onClick.AddListener(SelectFile);
        _loadButton.onClick.AddListener(() => StartCoroutine(LoadItem()));
        _buttonShowFormat.onClick.AddListener(ShowFormat);

        _stopUploadingButton.onClick.AddListener(() => { OnStopUploadCollections(); });
        // Panels are reset before the single-mode load, which replaces the current scene with the
        // login scene.
        _exitButton.onClick.AddListener(() =>
        {
            _selectPanel.SetActive(true);
            _loadingPanel.SetActive(false);
            SceneManager.LoadScene(loginScene.SceneName, LoadSceneMode.Single);
        });

        // Editing the URL or flipping either toggle can change which condition LoadingItemsCheck
        // tests, so the load button is re-evaluated on each change.
        _yandexDiskUrlInput.onValueChanged.AddListener((string str) => LoadingItemsCheck());
        _toggleLocalFolder.onValueChanged.AddListener((bool arg0) => LoadingItemsCheck());
        _toggleYandexDisk.onValueChanged.AddListener((bool arg0) => LoadingItemsCheck());

        // The folder starts at the asset bundle cache path and is shortened for display the same
        // way SelectFolder does it.
        _selectedFolderPath = AssetBundleLoader.LocalCachePath;
        var sFolderToText = _selectedFolderPath;

        if (sFolderToText.Length > pathMaxLength)
        {
            // Example: a 50-character path with pathMaxLength 36 keeps Substring(0, 18), adds
            // "...", then Substring(32, 18).
            sFolderToText = sFolderToText.Substring(0, pathMaxLength / 2) + "..." +
                            sFolderToText.Substring(sFolderToText.Length - pathMaxLength / 2, pathMaxLength / 2);
        }

        _textSelectFolder.text = sFolderToText;

        // No file is selected yet at this point, so the load button starts disabled.
        LoadingItemsCheck();
    }


    public void ShowLoadItemScreen(int id)
    {
        _id = id;
        // id must be a valid index into loadingStats, otherwise these lookups throw.
        _itemIcon.sprite = DatabaseUI.Instance.loadingStats[id].icon;
        _textTitle.text = DatabaseUI.Instance.loadingStats[id].title.ToUpper();
        _textFolder.text = DatabaseUI.Instance.loadingStats[id].folderTitle;

        LoadingItemsCheck();

        // Id 0 uses the cache root and id 1 uses its "sofas" subfolder with backslashes turned
        // into forward slashes; any other id keeps the previous folder.
        switch (id)
        {
            case 0:
                _selectedFolderPath = AssetBundleLoader.LocalCachePath;
                break;

            case 1:
                _selectedFolderPath = FileUtility.PathCombine(AssetBundleLoader.LocalCachePath, "sofas")
                    .Replace('\\', '/');
                break;
        }
    }

    private void SelectFolder()
    {
        // The dialog opens at the current folder; an empty or null result, as on cancel, keeps the
        // previous folder.
        var path = FileBrowser.OpenSingleFolder(DatabaseUI.Instance.loadingStats[_id].folderTitle,
            _selectedFolderPath);

        if (!string.IsNullOrEmpty(path))
        {
            string sFolderToText = _selectedFolderPath = path;

            if (path.Length > pathMaxLength)
            {
                sFolderToText = path.Substring(0, pathMaxLength / 2) + "..." +
                                path.Substring(path.Length - pathMaxLength / 2, pathMaxLength / 2);
            }

            _textSelectFolder.text = sFolderToText;
        }

        LoadingItemsCheck();
    }

    private void SelectFile()
    {
        // Unlike the folder dialog, a cancelled file dialog clears the stored path and puts the
        // default prompt back on the label.
        var path = FileBrowser.OpenSingleFile("Выберете файл с базой данных", _selectedFilePath, "csv");

        _selectedFilePath = path;
        if (!string.IsNullOrEmpty(path))
        {
            string sFileToText = path;
            if (path.Length > pathMaxLength)
            {
                sFileToText = path.Substring(0, pathMaxLength / 2) + "..." +
                              path.Substring(path.Length - pathMaxLength / 2, pathMaxLength / 2);
            }

            _textSelectFile.text = sFileToText;
        }
        else
        {
            _textSelectFile.text = "          Выбрать файл";
        }

        LoadingItemsCheck();
    }

    /// <summary>
    /// The local-folder toggle decides whether the folder path or the URL text counts as the
    /// source; a file is needed in both cases.
    /// </summary>
    void LoadingItemsCheck()
    {
        if (_toggleLocalFolder.isOn)
        {
            _loadButton.interactable = !string.IsNullOrEmpty(_selectedFolderPath) &&
                                       !string.IsNullOrEmpty(_selectedFilePath);
        }
        else
        {
            _loadButton.interactable = !string.IsNullOrEmpty(_yandexDiskUrlInput.text) &&
                                       !string.IsNullOrEmpty(_selectedFilePath);
        }
    }

    private void ShowFormat()
    {
        // Opens the format document from StreamingAssets with the operating system's default
        // handler.
        System.Diagnostics.Process.Start(Path.Combine(Application.streamingAssetsPath, "format.docx"));
    }


    /// <summary>
    /// Only id 0 runs an upload; any other id just switches panels and shows the exit button. After
    /// the upload task ends, the session is reset and fabrics are flushed before collections.
    /// </summary>
    private IEnumerator LoadItem()
    {
        _selectPanel.SetActive(false);
        _loadingPanel.SetActive(true);

        switch (_id)
        {
            case 0:
                _loadingInProcess.Show();
                // AsIEnumerator lets the coroutine wait on the Task.
                yield return UploadFabrics().AsIEnumerator();
                SessionInfo.ResetSession();
                DataContainer.Fabrics.UploadDataAndClear();
                DataContainer.Collections.UploadDataAndClear();
                break;
        }

        // Waits one frame before hiding the progress indicator and swapping the stop button for
        // the exit button.
        yield return null;
        _loadingInProcess.Hide();
        _stopUploadingButton.Hide();
        _exitButton.Show();
    }

    /// <summary>
    /// Builds the upload config from the current selections. The source is then picked by
    /// _toggleYandexDisk: when it is on, the URL text replaces the folder path and a matching file
    /// handler is used.
    /// </summary>
    async Task UploadFabrics()
    {
        // Stop is shown and exit hidden while the job runs; LoadItem reverses this once the task
        // has finished.
        _stopUploadingButton.Show();
        _exitButton.Hide();

        _logLines.ClearAll();

        _uploadTool = new CollectionUploadTool();
        var config = new CollectionUploadTool.Config()
        {
            selectedFilePath = _selectedFilePath,
            selectedFolderPath = _selectedFolderPath,
            OnWorkLog = OnWorkLog,
            OnWorkWarning = OnWorkWarning,
            isForceUpdate = _toggleLForceUpdate.isOn
        };

        if (_toggleYandexDisk.isOn)
        {
            config.selectedFolderPath = _yandexDiskUrlInput.text;
            config.FileToolHandler = new YandexDiskFileToolHandler();
        }
        else
        {
            config.selectedFolderPath = _selectedFolderPath;
            config.FileToolHandler = new LocalDiskFileToolHandler();
        }

        await _uploadTool.UploadCollection(config);
    }

    private void OnWorkWarning(string line)
    {
        _logLines.AddLine(line, _colorWarningLine);
    }

    private void OnWorkLog(string line)
    {
        _logLines.AddLine(line, _colorNormalLine);
    }

    private void ClearInfoText()
    {
    }

    /// <summary>
    /// The button is hidden at once. The null-conditional call covers the case where no upload has
    /// been started yet.
    /// </summary>
    public void OnStopUploadCollections()
    {
        _stopUploadingButton.Hide();
        _uploadTool?.StopUpload();
    }
}
