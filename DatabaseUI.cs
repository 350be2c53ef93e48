/*
 * Scene component holding shared UI assets set in the inspector: placeholder sprites and texts,
 * stat lists and two details lookup tables. On Awake it publishes itself and copies the fonts and
 * gray colors into static properties. Those statics stay empty until this component has awoken.
 */
using System.Collections.Generic;
using UnityEngine;

public class DatabaseUI : MonoBehaviour
{
    public static DatabaseUI Instance { get; private set; }

    public static Font BoldSizeFont { get; private set; }
    public static Font NormalSizeFont { get; private set; }
    public static Color ColorGraySelected { get; private set; }
    public static Color ColorGrayUnselected { get; private set; }

    public Texture defaultTextureFabric;
    public Sprite fabricPlaceholder;
    public Sprite sofaPlaceholder;
    public Sprite directionIconUp;
    public Sprite directionIconDown;
    public float fullHDWidth = 1920f;

    public List<ItemMarkStats> _markStats = new List<ItemMarkStats>();
    public List<ColorStats> colorStats = new List<ColorStats>();
    public List<LoadItemStats> loadingStats = new List<LoadItemStats>();

    public string placeholderFabricFavoriteText;
    public string placeholderFabricWatchedText;
    public string placeholderSofaFavoriteText;
    public string placeholderSofaWatchedText;
    public string placeholderSofaGlobalVariantsText;
    public string placeholderSofaLocalVariantsText;

    [SerializeField] private DetailsDictionary _detailsDictionary;
    [SerializeField] private DetailsDictionary _fabricSpecsDictionary;
    [SerializeField] private Font _boldSizeFont;
    [SerializeField] private Font _normalSizeFont;
    /// <summary>
    /// Inspector defaults: a darker gray marks selected items and a lighter gray marks unselected
    /// ones.
    /// </summary>
    [SerializeField] private Color _colorGraySelected = new Color(0.3f, 0.3f, 0.3f);
    [SerializeField] private Color _colorGrayUnselected = new Color(0.6f, 0.6f, 0.6f);

    /// <summary>
    /// Both lookups read through to the serialized dictionaries on every access, so they reflect
    /// later changes to them.
    /// </summary>
    public Dictionary<string, Details> DetailsDict => _detailsDictionary.detailsDict;
    public Dictionary<string, Details> FabricSpecsDict => _fabricSpecsDictionary.detailsDict;

    private void Awake()
    {
        // A second instance that wakes later replaces Instance as well as the static fonts and
        // colors.
        Instance = this;
        BoldSizeFont = _boldSizeFont;
        NormalSizeFont = _normalSizeFont;
        ColorGraySelected = _colorGraySelected;
        ColorGrayUnselected = _colorGrayUnselected;
    }
}
