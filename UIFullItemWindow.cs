/*
 * A full-screen fabric card that lists a collection's visible fabrics in a page view and shows one
 * chosen fabric's details, image, care and spec icons and up to five companion fabrics.
 * SetCollection stores the collection, picks a fabric through GetFabrics and fills the page view,
 * and SetFabricValues fills every detail field and starts two coroutines for the image and the
 * companions. The counter _fabricValuesVersion is raised each time a fabric is shown, and both
 * coroutines stop writing to the UI once it no longer matches the value they captured, so a slow
 * load cannot overwrite a newer fabric. Clicking a companion tile goes back through SetCollection
 * with that fabric's collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using DefaultNamespace.Controllers;
using FileExtension.sdk.Tools;
using Session;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Toggle = UnityEngine.UI.Toggle;

// ReSharper disable RedundantStringFormatCall
#pragma warning disable 612
#pragma warning disable 618

public class UIFullItemWindow : UIAbstractWindow
{
    [Header("Fabric UI")]
    [SerializeField] private Image _fullSizeImage;
    [SerializeField] private Image _fabricPlaceholderImage;
    [SerializeField] private Toggle _favoriteButton;
    [SerializeField] private UIExtraLines _extraLines;
    [SerializeField] private UIExtraLines _brandTextLines;
    [SerializeField] private TextMeshProUGUI _titleText;
    [SerializeField] private Text _onStockText;
    [SerializeField] private UiTextShow _priceText;
    [SerializeField] private UiTextShow _categoryText;
    [SerializeField] private Text _collectionText;
    [SerializeField] private Text _materialText;
    [SerializeField] private Text _widthText;
    [SerializeField] private Text _densityText;
    [SerializeField] private Text _hardnessText;
    [SerializeField] private Text _typeText;
    [SerializeField] private Text _countryText;
    [SerializeField] private Text _rapportText;
    [SerializeField] private Image _directionImage;

    [Header("Description Tabs")]
    [SerializeField] private Button _descriptionTab;
    [SerializeField] private Button _careTab;
    [SerializeField] private GameObject _descriptionContainer;
    [SerializeField] private GameObject _careContainer;
    [SerializeField] private UIItemTile _descriptionSample;
    [SerializeField] private UIItemTile _careSample;

    [Header("Fabric List UI")]
    [SerializeField] private UIPageView _fabricPageView;
    
    [Header("Other UI")]
    [SerializeField] private Text _textRecommendedTitle;
    [SerializeField] private RectTransform _companionsContainer;
    [SerializeField] private UIItemDraggableTile _companionsSample;

    /// <summary>
    /// Tile pools: tiles are only hidden and reused between fabrics, never destroyed, and new ones
    /// are instantiated only when a pool is too short.
    /// </summary>
    private readonly List<UIItemTile> _fabricTiles = new List<UIItemTile>();
    private readonly List<UIItemTile> _careTiles = new List<UIItemTile>();
    private readonly List<UIItemTile> _specsTiles = new List<UIItemTile>();
    private readonly List<UIItemTile> _companionTiles = new List<UIItemTile>();
    /// <summary>
    /// Assigned after _favoriteButton.isOn is set in SetFabricValues, so the onValueChanged handler
    /// fired by that assignment still compares the previous _currentFabric with
    /// SessionInfo.CurrentFabric.
    /// </summary>
    private FabricEntry _currentFabric;
    /// <summary>
    /// Bumped in SetFabricValues before its coroutines start; each coroutine keeps a copy and
    /// treats a mismatch as a sign that a newer fabric has replaced it.
    /// </summary>
    private int _fabricValuesVersion;
    /// <summary>
    /// The collection last passed to SetCollection; OnAfterShowWindow shows it again and HideWindow
    /// unloads its fabrics.
    /// </summary>
    private CollectionEntry _abstractCollection;

    private float _maxPosition;
    private CollectionEntry _backCollectionEntry;

    /// <summary>
    /// Read from the project attribute in SetCollection and used by SpawnCompanions to decide which
    /// fabrics can appear as companions.
    /// </summary>
    private bool _isShowAllFabrics;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);

        _companionsSample.gameObject.SetActive(false);
        
        // The two tabs are exclusive: each hides both containers and then shows only its own.
        _descriptionTab.onClick.AddListener(() =>
        {
            HideAllDescription();
            _descriptionContainer.SetActive(true);
        });
        _careTab.onClick.AddListener(() =>
        {
            HideAllDescription();
            _careContainer.SetActive(true);
        });
        _favoriteButton.onValueChanged.AddListener((state) =>
        {
            // Favorites change only when the toggle belongs to the fabric the session considers
            // current.
            if (_currentFabric == SessionInfo.CurrentFabric)
            {
                if (state)
                {
                    SessionInfo.AddFavoriteFabric(SessionInfo.CurrentFabric);
                }
                else
                {
                    SessionInfo.RemoveFavoriteFabric(SessionInfo.CurrentFabric);
                }
            }
        });
    }

    /// <summary>
    /// Hides the sofa and sets up the manager's window stack, tabs and back button for this fabric
    /// view.
    /// </summary>
    public override void ShowWindow()
    {
        base.ShowWindow();

        SofaController.HideSofa();

        Manager.ShowWindow(UIWindow.FullItemWindow);
        Manager.HideWindow(UIWindow.SofaInfoWindow);
        Manager.ActionUnselectAllTabsForWindow(UIWindow.FullItemWindow);
        Manager.ActionSetShownedTabs(UIDownPanelWindow.ShownTabs.FabricWindow);

        Manager.ShowUiElements(UiElementsEnum.ButtonBack | UiElementsEnum.TabsButtons);

        Manager.SetStackWindows(new[]
        {
            UIWindow.DownPanel,
            UIWindow.MainFrameWithContextButtons,
            UIWindow.TopPanel
        });
    }

    public override void OnAfterShowWindow()
    {
        // Re-applies the stored collection each time the window appears; nothing is shown if
        // SetCollection has not been called yet.
        if (_abstractCollection != null)
        {
            SetCollection(_abstractCollection);
        }
    }

    public override void HideWindow()
    {
        // A null collection gives an empty list, so hiding before any collection was set unloads
        // nothing.
        foreach (FabricEntry fabric in _abstractCollection?.Fabrics ?? new List<FabricEntry>())
        {
            fabric.Unload(ImageQuality.LQ, ImageQuality.HQ);
        }
        
        base.HideWindow();
    }

    /// <summary>
    /// Entry point from outside and from companion clicks: with abstractFabric null, the first
    /// fabric of the collection is shown, otherwise the given one.
    /// </summary>
    public void SetCollection(CollectionEntry abstractCollection, FabricEntry abstractFabric = null)
    {
        if (abstractCollection == null)
            return;
        _abstractCollection = abstractCollection;
        SessionInfo.SelectCollection(_abstractCollection);
        Manager.UpdateFabricSofaVariants();

        SessionInfo.CurrentProject.TryGetAttributeBool(ProjectAttributesKeys.ShowAllFabricsBool, out _isShowAllFabrics);

        var fabrics = GetFabrics(abstractCollection, abstractFabric);

        // The page view gets the filtered, name-sorted array plus the selected fabric, and its
        // arrows depend on the array length.
        StartCoroutine(_fabricPageView.SetTiles(fabrics, Manager, abstractFabric));
        
        _fabricPageView.ScrollArrowsShowing(fabrics.Length);
    }

    /// <summary>
    /// Fills the detail panel as a side effect, then returns the fabrics the page view should list.
    /// </summary>
    private FabricEntry[] GetFabrics(CollectionEntry abstractCollection, FabricEntry abstractFabric = null)
    {
        List<FabricEntry> fabricEntries = CollectionsUtils.GetFabricsInCollection(abstractCollection);
        
        // The detail panel uses CollectionsUtils' list, while the returned array is built from
        // abstractCollection.Fabrics with separate filters.
        if (abstractFabric != null)
        {
            SetFabricValues(abstractFabric);
        }
        else if (fabricEntries.Any())
        {
            SetFabricValues(fabricEntries.First());
        }

        bool isShowAll;
        SessionInfo.CurrentProject.TryGetAttributeBool(ProjectAttributesKeys.ShowAllFabricsBool, out isShowAll);
        List<FabricEntry> entries = new List<FabricEntry>();
        // Show-all keeps every fabric in the collection; otherwise only fabrics whose productId
        // counts as project content are kept.
        if (isShowAll)
        {
            entries = abstractCollection.Fabrics.ToList();
        }
        else
        {
            foreach (FabricEntry fabricEntry in abstractCollection.Fabrics)
            {
                if (SessionInfo.CurrentProject.IsContentProduct(fabricEntry.productId))
                {
                    entries.Add(fabricEntry);
                }
            }
        }
            
        // FabricsIsShow filters after the project check, and sorting by name gives the page view a
        // stable order.
        return entries
            .Where(CollectionsUtils.FabricsIsShow)
            .OrderBy(x => x.name)
            .ToArray();
    }

    /// <summary>
    /// Both fields are hidden first, so exactly one of them, or none, ends up visible per fabric.
    /// </summary>
    private void SetPriceCategory(FabricEntry fabric)
    {
        _priceText.Hide();
        _categoryText.Hide();
        
        // Sofa projects show the collection's category; a category of 0 or less, or a collection
        // outside the project's content, falls back to the on-request text with an empty header.
        if (SessionInfo.CurrentProject.IsSofaProject())
        {
            if (SessionInfo.CurrentProject.IsContentProduct(_abstractCollection.productId) && _abstractCollection.category > 0)
            {
                _categoryText.SetTextHeader("Категория:");
                _categoryText.SetValue(_abstractCollection.category.ToString());
            }
            else
            {
                _categoryText.SetTextHeader(string.Empty);
                _categoryText.SetValue("По запросу");
            }

            _categoryText.Show();
        }
        else
        {
            // Other projects show a store price only when both the collection and the fabric are
            // project content and storePrice is above 0, e.g. 1200 becomes "1200 .–"; otherwise
            // the category field is reused with a price header.
            if (SessionInfo.CurrentProject.IsContentProduct(_abstractCollection.productId) && 
                SessionInfo.CurrentProject.IsContentProduct(fabric.productId) && fabric.storePrice > 0)
            {
                _priceText.SetValue($"{fabric.storePrice} .–");
                _priceText.Show();
            }
            else
            {
                _categoryText.SetTextHeader("Цена:");
                _categoryText.SetValue("По запросу");
                _categoryText.Show();
            }
        }
    }

    /// <summary>
    /// Needs _abstractCollection to be set before it is called, since the stock, price and
    /// collection checks read it.
    /// </summary>
    public void SetFabricValues(FabricEntry fabric)
    {
        Debug.Log("Fabric - " + fabric.productId);
        // Only the low-quality image of the previous fabric is released here; HideWindow also
        // releases HQ.
        _currentFabric?.Unload(ImageQuality.LQ);

        _titleText.text = fabric.name;

        // With ids ["A","B"], Join gives "A, B", the first Replace gives "A,  B", the second gives
        // "A, B", and Split yields "A" and " B".
        _brandTextLines.SetLinesManufacturers(
            string.Join(", ", fabric.manufacturerIds.ToArray()).Replace(",", ", ").Replace("  ", " ").Split(','));

        // In sofa projects stock depends only on both products being project content; elsewhere
        // storeAvailable must also be true.
        if (SessionInfo.CurrentProject.IsSofaProject())
        {
            if (SessionInfo.CurrentProject.IsContentProduct(_abstractCollection.productId) &&
                SessionInfo.CurrentProject.IsContentProduct(fabric.productId))
            {
                _onStockText.text = "Есть в наличии";
            }
            else
            {
                _onStockText.text = "Нет в наличии";
            }
        }
        else
        {
            if (SessionInfo.CurrentProject.IsContentProduct(_abstractCollection.productId) &&
                SessionInfo.CurrentProject.IsContentProduct(fabric.productId) && fabric.storeAvailable)
            {
                _onStockText.text = "Есть в наличии";
            }
            else
            {
                _onStockText.text = "Нет в наличии";
            }
        }
        
        SetPriceCategory(fabric);

        _collectionText.text = _abstractCollection?.name;
        _materialText.text = string.Join(", ", fabric.materialsList.ToArray()).Replace(",", ", ").Replace("  ", " ");
        _widthText.text = fabric.fabricRollWidth;
        // Turns an HTML superscript 2 into the Unicode superscript so the text component can show
        // square units.
        _densityText.text = fabric.materialDensity.Replace("<sup>2</sup>", "²");
        _hardnessText.text = fabric.materialAbrasionResistance;
        _typeText.text = fabric.type.ToString().Replace('_', ' ');
        _countryText.text = fabric.producingCountry;
        _rapportText.text = fabric.rapportSizeDescription;
        // Only "left", in any letter case, picks the down icon; every other value, including an
        // empty string, gets the up icon.
        _directionImage.sprite = fabric.materialDirection.Equals("left", System.StringComparison.OrdinalIgnoreCase)
            ? DatabaseUI.Instance.directionIconDown
            : DatabaseUI.Instance.directionIconUp;
        // The full image is cleared and the placeholder shown until SetFullImageToFabric swaps
        // them.
        _fullSizeImage.sprite = null;
        _fabricPlaceholderImage.sprite = DatabaseUI.Instance.fabricPlaceholder;
        _fabricPlaceholderImage.enabled = true;
        // Must come before the coroutines start so they capture the new value.
        _fabricValuesVersion++;
        StartCoroutine(SetFullImageToFabric(fabric));
        StartCoroutine(SpawnCompanions(fabric.companionFabricIds.ToArray()));

        _extraLines.SetLinesTags(fabric.tags);

        SessionInfo.AddWatchedFabric(fabric);
        SessionInfo.SelectFabric(fabric);

        _favoriteButton.isOn = SessionInfo.FavoriteFabrics.ContainsProductId(fabric.id);

        _currentFabric = SessionInfo.CurrentFabric;

        // Lists are joined and re-split on commas so entries that hold several comma-separated
        // keys become separate keys; care uses the dictionary value as tile text like specs do.
        SetDetailsContainer(fabric, string.Join(",", fabric.careList).Split(',').ToList(),
            DatabaseUI.Instance.DetailsDict, _careSample, _careContainer.transform, _careTiles, false);
        SetDetailsContainer(fabric, string.Join(",", fabric.detailsList).Split(',').ToList(),
            DatabaseUI.Instance.FabricSpecsDict, _descriptionSample, _descriptionContainer.transform, _specsTiles);
    }

    /// <summary>
    /// Tries LQ first and falls back to MQ if no sprite came back; the version check comes after
    /// both loads, so a stale result is dropped without touching the placeholder.
    /// </summary>
    private IEnumerator SetFullImageToFabric(FabricEntry fabricEntry)
    {
        var version = _fabricValuesVersion;
        Sprite spriteFullSize = null;
        yield return fabricEntry.Load(sprite => { spriteFullSize = sprite; }, ImageQuality.LQ);

        if (spriteFullSize == null)
        {
            yield return fabricEntry.Load(sprite => { spriteFullSize = sprite; }, ImageQuality.MQ);
        }

        if (version != _fabricValuesVersion)
        {
            yield break;
        }

        _fullSizeImage.sprite = spriteFullSize;

        _fabricPlaceholderImage.enabled = false;
    }

    /// <summary>
    /// Закрытие всех окон с описанием
    /// </summary>
    private void HideAllDescription()
    {
        _descriptionContainer.SetActive(false);
        _careContainer.SetActive(false);
    }

    /// <summary>
    /// Builds a name-to-fabric map of every fabric allowed as a companion; when two fabrics share a
    /// name, the one met last wins.
    /// </summary>
    private Dictionary<string, FabricEntry> GetFabricsByNameInProject(bool isShowAll)
    {
        Dictionary<string, FabricEntry> dict = new Dictionary<string, FabricEntry>();

        IEnumerable<CollectionEntry> collections;

        if (isShowAll)
        {
            collections = DataContainer.Collections.Values.Where(x => x.IsShow);
        }
        else
        {
            collections = GetCollectionsInProject();
        }

        foreach (CollectionEntry collectionValue in collections)
        {
            foreach (string fabricProductId in collectionValue.fabricProductId)
            {
                FabricEntry fabric = DataContainer.Fabrics.GetValueOrDefault(fabricProductId);

                // Skips ids missing from DataContainer.Fabrics and hidden fabrics; without
                // show-all the fabric itself must also be project content.
                if (fabric is {IsShow: true} && (isShowAll || SessionInfo.CurrentProject.IsContentProduct(fabric.productId)))
                {
                    dict[fabric.name] = fabric;
                }
            }
        }

        return dict;
    }

    /// <summary>
    /// Maps the project's integer product ids to collections via their string form and skips ids
    /// that have no collection.
    /// </summary>
    private List<CollectionEntry> GetCollectionsInProject()
    {
        var list = new List<CollectionEntry>();

        foreach (int productId in SessionInfo.CurrentProject.Products)
        {
            CollectionEntry collectionValue = DataContainer.Collections.GetValueOrDefault(productId.ToString());
            if (collectionValue != null)
            {
                list.Add(collectionValue);
            }
        }

        return list;
    }

    /// <summary>
    /// Looks at no more than the first five companion names, so fewer than five tiles appear when
    /// some names are unknown or hidden.
    /// </summary>
    private IEnumerator SpawnCompanions(string[] companions)
    {
        var version = _fabricValuesVersion;
        int showedTiles = 0;

        // All previous companion tiles are hidden before any are refilled, so leftovers from the
        // last fabric never stay visible.
        foreach (UIItemTile itemTile in _companionTiles)
        {
            itemTile.gameObject.SetActive(false);
        }

        Dictionary<string, FabricEntry> fabricEntriesInProject = GetFabricsByNameInProject(_isShowAllFabrics);

        for (int i = 0; i < companions.GetLength(0) && i < 5; i++)
        {
            // Checked on every iteration because the loop yields per companion and the user may
            // switch fabric meanwhile.
            if (version != _fabricValuesVersion)
            {
                yield break;
            }

            // Leading spaces are removed because names are matched exactly against fabric names in
            // the map.
            string fName = companions[i].TrimStart(' ');

            FabricEntry fabricsEntry = DictExtensions.GetValueOrDefault(fabricEntriesInProject, fName);

            if (fabricsEntry is {IsShow: true})
            {
                // Tiles are indexed by how many were shown so far, not by i, so skipped names
                // leave no gaps; localIndex is copied so the load callback uses this tile's slot.
                int localIndex = showedTiles;
                UIItemTile itemTile;

                if (_companionTiles.Count > localIndex)
                {
                    itemTile = _companionTiles[localIndex];
                }
                else
                {
                    itemTile = Instantiate(_companionsSample, _companionsContainer);
                    itemTile.transform.localScale = Vector3.one;
                    _companionTiles.Add(itemTile);
                }

                showedTiles++;
                
                itemTile.gameObject.SetActive(true);
                itemTile.PreInit(fabricsEntry.name);
            
                yield return fabricsEntry.Load(sprite =>
                {
                    // The load callback repeats the version check because the image may arrive
                    // after a newer fabric was selected.
                    if (version != _fabricValuesVersion)
                    {
                        return;
                    }

                    _companionTiles[localIndex].Init(fabricsEntry.name, "",
                        sprite, _ =>
                        {
                            // Opens the first collection whose Fabrics contains the companion and
                            // shows that fabric in it; SetCollection ignores a null result.
                            CollectionEntry collectionValue = DataContainer.Collections.Values
                                .FirstOrDefault(x =>
                                    x.Fabrics.Contains(fabricsEntry));

                            SetCollection(collectionValue, fabricsEntry);
                        });
                }, ImageQuality.HQ);
            }

            yield return new WaitForEndOfFrame();
        }

        // Reached only when the loop finishes; an early exit leaves the title as it was.
        _textRecommendedTitle.gameObject.SetActive(showedTiles > 0);
    }

    /// <summary>
    /// Rebuilds an icon tile list from detail keys: tiles are hidden, keys found in dict are shown
    /// in order, and keys not found are skipped.
    /// </summary>
    private void SetDetailsContainer(FabricEntry fabric, List<string> textileDetails, Dictionary<string, Details> dict,
        UIItemTile sample, Transform container, List<UIItemTile> list, bool useKeyAsText = false)
    {
        foreach (UIItemTile itemTile in list)
        {
            itemTile.gameObject.SetActive(false);
        }

        // A null list leaves every tile in the pool hidden.
        if (textileDetails == null)
            return;

        var index = -1;

        for (int i = 0; i < textileDetails.Count; i++)
        {
            // Spaces are stripped inside the caller's list so keys like " soft" match "soft"; the
            // list passed in is changed.
            textileDetails[i] = textileDetails[i].Replace(" ", "");
            if (dict.ContainsKey(textileDetails[i]))
            {
                // index counts only matched keys, so the n-th known key goes to the n-th tile.
                index++;
                UIItemTile itemTile;
                
                if (list.Count <= i)
                {
                    UIItemTile newTile = Instantiate(sample, container);
                    newTile.transform.localScale = Vector3.one;
                    list.Add(newTile);
                }

                itemTile = list[index];
            
                itemTile.gameObject.SetActive(true);
            
                // The key itself or the dictionary entry's value becomes the tile text; the icon
                // always comes from the dictionary.
                if (useKeyAsText)
                {
                    itemTile.Init(textileDetails[i], "", dict[textileDetails[i]].icon);
                }
                else
                {
                    itemTile.Init(dict[textileDetails[i]].value, "", dict[textileDetails[i]].icon);
                }
            }
        }

        // The sample tile acts only as a template and is kept hidden.
        sample.gameObject.SetActive(false);
    }
}
