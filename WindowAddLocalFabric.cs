/*
 * Collects an image file and a two-number rapport for a new local fabric and passes them to
 * OnSelectConfig as a Config. The create button is interactable only when both rapport fields and
 * the chosen path are non-empty. That check runs on enable, on each text change and after each
 * file pick. The caller drives the in-progress panel and the progress text.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using Crosstales.FB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowAddLocalFabric : MonoBehaviour
{
    public class Config
    {
        public string PathToImage { get; set; }
        public Vector2 Rapport { get; set; }
    }
    
    [SerializeField] private TMP_InputField _rapportWidth;
    [SerializeField] private TMP_InputField _rapportHeight;
    [SerializeField] private Text _textSelectFile;
    [SerializeField] private Button _buttonCreateNewLocalFabric;
    [SerializeField] private Transform _contentFabricInProcess;
    [SerializeField] private int pathMaxLength = 36;
    [SerializeField] private TextMeshProUGUI _textProgress;

    public Action<Config> OnSelectConfig;
    
    private string _selectedFolderPath;

    private void Awake()
    {
        _rapportWidth.onValueChanged.AddListener(OnChangeText);
        _rapportHeight.onValueChanged.AddListener(OnChangeText);
    }

    private void OnEnable()
    {
        UpdateButtonStatus();
        HideCreateFabricInProcess();
    }

    private void OnChangeText(string arg0)
    {
        UpdateButtonStatus();
    }

    private void UpdateButtonStatus()
    {
        bool isValid = !string.IsNullOrEmpty(_rapportWidth.text) &&
                       !string.IsNullOrEmpty(_rapportHeight.text) &&
                       !string.IsNullOrEmpty(_selectedFolderPath);
        _buttonCreateNewLocalFabric.interactable = isValid;
    }

    public void OnPressSelectLocalFile()
    {
        var filePath = FileBrowser.OpenSingleFile("Выберите картинку", "",
            new ExtensionFilter("Image Files", "jpg", "png"));
        if (!string.IsNullOrEmpty(filePath))
        {
            _selectedFolderPath = filePath;
            // For display, long paths keep their first and last halves around "...". With the
            // default of 36, a 50-character path shows 18 + 3 + 18 = 39 characters, while the full
            // path is kept for creation.
            if (filePath.Length > pathMaxLength)
            {
                filePath = filePath.Substring(0, pathMaxLength / 2) + "..." +
                           filePath.Substring(filePath.Length - pathMaxLength / 2, pathMaxLength / 2);
            }

            _textSelectFile.text = filePath;
        }

        UpdateButtonStatus();
    }

    public void OnPressClose()
    {
        gameObject.Hide();
    }

    public void OnPressCreateLocalFabrics()
    {
        // Dots become commas and parsing uses a comma separator, so "1.5" and "1,5" both give 1.5
        // whatever the system culture is.
        var xString = _rapportWidth.text.Replace('.', ',');
        var yString = _rapportHeight.text.Replace('.', ',');

        var commaDecimal = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = "," };

        Vector2 result;
        // Nothing is raised if either value fails to parse or the chosen file no longer exists.
        if (float.TryParse(xString, System.Globalization.NumberStyles.Float, commaDecimal, out result.x) &&
            float.TryParse(yString, System.Globalization.NumberStyles.Float, commaDecimal, out result.y) &&
            System.IO.File.Exists(_selectedFolderPath))
        {
            OnSelectConfig?.Invoke(new Config
            {
                Rapport = result,
                PathToImage = _selectedFolderPath,
            });
        }
    }

    public void ShowCreateFabricInProcess()
    {
        _contentFabricInProcess.Show();
    }

    public void HideCreateFabricInProcess()
    {
        _contentFabricInProcess.Hide();
    }

    public void SetTextProgress(string text)
    {
        // The progress label is optional, and without one the text is ignored.
        if (_textProgress != null)
        {
            _textProgress.text = text;
        }
    }
}
