/*
 * Lists the current project's sofa variants as tiles grouped under manufacturer rows, and lets the
 * user select, favorite, delete and filter them. ShowWindow decides whether to rebuild:
 * DeleteItemTiles parks the tiles in a reuse stack and destroys the rows, then SpawnItemTiles
 * builds tiles through MakeSofaTiles and MakeTile and loads their images one at a time.
 * _sofasTiles maps each entry to its tile and is shared by selection, filtering and the image
 * loop. A null map is what tells MakeSofaTiles to build again. FilterItems toggles tiles, then
 * refreshes the row layout.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Controllers;
using DefaultNamespace;
using DefaultNamespace.Controllers;
using FileExtension.sdk.Tools;
using SofaWindowScripts;
using UnityEngine;
using UnityEngine.UI;

public class UISofaWindow : UIListItemsWindow
{
    /// <summary>
    /// Entry-to-tile map, set to null by DeleteItemTiles so that the next MakeSofaTiles call
    /// rebuilds it.
    /// </summary>
    private Dictionary<SofaEntry, UIItemTile> _sofasTiles;
    /// <summary>
    /// Last selected entry, kept across rebuilds so that MakeTile can restore the selection on its
    /// variant.
    /// </summary>
    private SofaEntry _selectedSofa;

    /// <summary>
    /// Deactivated tiles kept for reuse instead of being destroyed; 100 is only the initial
    /// capacity, not a limit.
    /// </summary>
    private Stack<UIItemTile> _oldItems = new Stack<UIItemTile>(100);

    private List<SofaLineManufacture> _listManufacture = new List<SofaLineManufacture>();


    [SerializeField] private SofaLineManufacture _sofaLineManufacturePrefab;
    [SerializeField] private Transform _oldItemsRoot;
    /// <summary>
    /// Project id from the previous ShowWindow; null until the first show, which forces the first
    /// build.
    /// </summary>
    private int? _oldProjectId;


    public override int displayOrderPriority { get; } = 100;


    public override void ShowWindow()
    {
        base.ShowWindow();

        Manager.ShowUiElements(UiElementsEnum.ButtonBack | UiElementsEnum.TabsButtons | UiElementsEnum.SearchInput);
        Manager.ActionSelectSofaTab();
        Manager.HideWindow(UIWindow.FabricWindow);
        Manager.ShowWindow(UIWindow.LeftPanel, false, false);
        Manager.ShowWindow(UIWindow.DownPanel, false, false);
        Manager.SetVisibleHideSofaDescriptionPanel();
        Manager.HideWindow(UIWindow.ButtonSwitch);
        Manager.ActionSetShownedTabs(UIDownPanelWindow.ShownTabs.SofaWindowVariants);
        Manager.ActionClearFilter();

        Manager.SetStackWindows(UIWindow.UpdateWindow, UIWindow.DecorationsWindow);

        SofaController.HideSofa();
        // Blanks the template tile's texts and callbacks, so clones made from it start empty
        // before MakeTile fills them.
        _tileSample.Init("", "", null, null, null, false, null, false);

        // Example: shown for project 5, then reopened for project 7, gives a rebuild; reopened for
        // 5 gives no rebuild unless the export window flagged sofas as changed.
        bool needReSpawnItemTiles = !_oldProjectId.HasValue || _oldProjectId.Value != Session.SessionInfo.CurrentProject.Id || UIExportWindow.IsNeedsToUpdateSofas;
        _oldProjectId = Session.SessionInfo.CurrentProject.Id;
        if (needReSpawnItemTiles)
        {
            DeleteItemTiles();
            SpawnItemTiles();
            UIExportWindow.IsNeedsToUpdateSofas = false;
        }
        else if (disabledOnce) 
        {
            disabledOnce = false;
            SpawnItemTiles();
        }

        UnselectAllTiles();
        ExpandContainer(Manager.GetPanelVisibility(UIWindow.DownPanel));
        Manager.ActionSwitchDownPanelDelay(UIDownPanelWindow.ActiveTab.Favorite, 0f);

        // Reapplies filtering with an empty search and a new filter object, so tiles hidden by an
        // earlier search are evaluated again.
        FilterItems("", new FilterSofaStats());
        Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
    }

    public override bool OnPressBack()
    {
        Manager.SetStackWindows();
        Manager.ShowWindow(UIWindow.UpdateWindow, true, true);
        return false;
    }

    private void SelectSofa(UIItemTile tile, SofaEntry sofaEntry)
    {
        UnselectAllTiles();
        tile.Select(true);
        _selectedSofa = sofaEntry;

        (Manager.GetWindow(UIWindow.DownPanel) as UIDownPanelWindow).ShowSelectSofaVariants(sofaEntry);
        Manager.ShowButtonInfo(sofaEntry);
        GlobalEvents.SofaEntityUpdatedAction?.Invoke(sofaEntry);
    }

    private bool CheckPermissionsShowDisableModel()
    {
        return Session.SessionInfo.UserData.PermissionsList.CheckPermission(
            Session.PermissionsNames.view_model_in_technical_fabric);
    }

    protected override void DeleteItemTiles()
    {
        // Values are copied with ToList before the loop moves each tile under _oldItemsRoot and
        // pushes it onto the reuse stack.
        foreach (UIItemTile i in _sofasTiles.Values.ToList())
        {
            _oldItems.Push(i);
            i.transform.parent = _oldItemsRoot;
            i.gameObject.SetActive(false);
        }
        _sofasTiles.Clear();
        _sofasTiles = null;

        // Manufacturer rows are not pooled: each is hidden and destroyed, and the list is cleared
        // for the next build.
        foreach (SofaLineManufacture i in _listManufacture)
        {
            Component component = (Component)i;
            component.Hide();
            Destroy(component.gameObject);
        }
        _listManufacture.Clear();
    }

    /// <summary>
    /// Runs as async void, so exceptions are only logged in the catch below. Images load one tile
    /// at a time, and the loop returns early if the window's object becomes inactive.
    /// </summary>
    protected override async void SpawnItemTiles()
    {
        try
        {
            IEnumerable<SofaEntry> sofaVariants = SofaEntryTools.GetSofasVariantsByProject(Session.SessionInfo.CurrentProject, CheckPermissionsShowDisableModel());
            MakeSofaTiles(sofaVariants);

            while (itemTilesForLoading != null && itemTilesForLoading.Count > 0)
            {
                if (!gameObject.activeSelf)
                {
                    return;
                }
    
                // Called before each pick, so index 0 is taken from the list in whatever order it
                // now has.
                SortingTilesForBetterVisuals();
                int idx = 0;
                UIItemTile loadingTile = itemTilesForLoading[idx];
                // Reverse lookup of the entry that owns this tile; it yields null if the tile is
                // no longer in the map.
                SofaEntry sofaEntry = _sofasTiles.FirstOrDefault(f => f.Value == loadingTile).Key;
                if (sofaEntry != null)
                {
                    var tileSprite = sofaEntry.GetSprite();
                    if (tileSprite == null)
                    {
                        Debug.Log("---UI_SOFA_WINDOW--- SpawnItemTiles " + sofaEntry.name + " Load(Action<Sprite>, ImageQuality)");
                        await sofaEntry.Load(sprite =>
                        {
                            tileSprite = sprite;
                            Debug.Log("---UI_SOFA_WINDOW--- SpawnItemTiles " + sofaEntry.name + " Load(Action<Sprite>, ImageQuality) COMPLETE");
                        });
                    }
                    else
                    {
                        Debug.Log("---UI_SOFA_WINDOW--- SpawnItemTiles " + sofaEntry.name + " sprite prepared");
                    }

                    // The entry and its sprite are read again after the await, because the map can
                    // change while the load is running; the sprite comes from the entry, not from
                    // the callback.
                    sofaEntry = _sofasTiles.FirstOrDefault(f => f.Value == loadingTile).Key;
                    tileSprite = sofaEntry.GetSprite();
                    loadingTile.SetSmallImage(tileSprite);
                }
                // Guards RemoveAt in case the pending list was emptied during the await.
                if (itemTilesForLoading.Count > 0)
                {
                    itemTilesForLoading.RemoveAt(idx);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        Debug.Log($"---UI_SOFA_WINDOW--- SpawnItemTiles INIT_COMPLETE itemTilesForLoadingCount: {itemTilesForLoading?.Count}");
    }

    private void UnselectAllTiles()
    {
        foreach (var tile in _sofasTiles.Values)
        {
            if (tile != null)
            {
                tile.Select(false);
            }
        }
    }

    private void MakeSofaTiles(IEnumerable<SofaEntry> sofaVariants)
    {
        // A non-null map means the tiles already exist, so only the log in the else branch runs.
        if (_sofasTiles == null)
        {
            _sofasTiles = new Dictionary<SofaEntry, UIItemTile>();

            // The template is active only while it is being cloned and is hidden again at the end,
            // so it never shows in the list itself.
            _tileSample.gameObject.SetActive(true);

            Dictionary<string, List<SofaEntry>> sofaGroups = new Dictionary<string, List<SofaEntry>>();
            foreach (var sofa in sofaVariants)
            {
                var manufacturer = sofa.Manufacturer;
                // Fallback group name for sofas that have no manufacturer.
                string nameGroup = "Другие";
                if (manufacturer != null)
                {
                    nameGroup = manufacturer.name;
                }

                var list = DictExtensions.GetValueOrDefault(sofaGroups, nameGroup);
                if (list == null)
                {
                    list = new List<SofaEntry>();
                    sofaGroups[nameGroup] = list;
                }

                list.Add(sofa);
            }

            var sofaGroupsList = sofaGroups.ToList();
            // Ordinal sort by UTF-16 code units: "Alpha" comes before "beta", and Latin names come
            // before Cyrillic ones.
            sofaGroupsList.Sort(((x, y) => string.CompareOrdinal(x.Key, y.Key)));
            foreach (var group in sofaGroupsList)
            {
                var nameGroup = group.Key;
                var groupSofas = group.Value;

                //---window line manufacture---//
                SofaLineManufacture manufacture = Instantiate(_sofaLineManufacturePrefab, _tilesContainer);
                manufacture.Show();
                // The row label is shown only when there are two or more groups; a single group
                // gets an empty label.
                manufacture.SetNameManufacture(sofaGroupsList.Count > 1 ? nameGroup : string.Empty);
                _listManufacture.Add(manufacture);
                //---window line manufacture---//

                foreach (var sofaEntry in groupSofas)
                {
                    UIItemTile tile = null;
                    // Reuses a parked tile when one is available; otherwise a new one is cloned
                    // from the template.
                    if (_oldItems.Count > 0)
                    {
                        tile = _oldItems.Pop();
                    }
                    else
                    {
                        tile = Instantiate(_tileSample, _tilesContainer);
                    }
                    // Scale is reset and the tile is moved to the last sibling, so tiles follow
                    // the sorted group order.
                    tile.transform.localScale = Vector3.one;
                    tile.name = $"UIItemTileSampleSofa {sofaEntry.id}";
                    tile.gameObject.SetActive(true);
                    tile.transform.SetAsLastSibling();
                    _sofasTiles.Add(sofaEntry, tile);

                    MakeTile(sofaEntry, tile);

                    //---window line manufacture---//
                    manufacture.AddItem(tile);
                    //---window line manufacture---//
                }
            }
            _tileSample.gameObject.SetActive(false);
            // Every new tile starts in the pending image list that SpawnItemTiles works through.
            itemTilesForLoading = _sofasTiles.Values.ToList();
            Debug.Log($"---UI_SOFA_WINDOW--- SpawnItemTiles (fistime) itemTilesForLoadingCount: {itemTilesForLoading.Count}");
        }
        else
        {
            Debug.Log($"---UI_SOFA_WINDOW--- SpawnItemTiles (continue) itemTilesForLoadingCount: {itemTilesForLoading?.Count}");
        }
    }

    private void MakeTile(SofaEntry sofaEntry, UIItemTile loadingTile)
    {
        if (sofaEntry != null)
        {
            // The id and variant flag are captured for the callbacks; an entry with a non-empty
            // superId counts as a variant.
            var localSofaId = sofaEntry.id;
            var isVariant = !string.IsNullOrEmpty(sofaEntry.superId);
            
            loadingTile.Init(titleText: sofaEntry.name,
                descriptionText: sofaEntry.GetSofaAttribute("type_of_furniture"),
                smallImage: null,
               (tile) => { SelectSofa(tile, sofaEntry); },
               (state) =>
               {
                   if (state)
                   {
                       Session.SessionInfo.AddFavoriteSofa(sofaEntry);
                   }
                   else
                   {
                       // Removal looks the entry up again by the captured id in
                       // DataContainer.Sofas, while adding uses the closure's entry.
                       Session.SessionInfo.RemoveFavoriteSofa(DataContainer.Sofas[localSofaId]);
                   }
               },
                Session.SessionInfo.FavoriteSofas.ContainsKey(localSofaId),
                (action) =>
                {
                    Debug.Log("Try to delete sofa: " + localSofaId);
                    // RefreshTiles is passed as the callback for when the deletion finishes.
                    DeleteSofaUtil.TryDeleteSofa(isVariant, sofaEntry, localSofaId, RefreshTiles);
                },
                isVariant || UserCanDeleteSofaProduct(Session.SessionInfo.CurrentProject));
            loadingTile.SetDefaultImage();
            // After a rebuild, the tile whose entry shares name and bundle with the previous
            // selection is selected again, and the down panel shows its variants.
            if (_selectedSofa != null && IsVariantSofa(_selectedSofa, sofaEntry))
            {
                loadingTile.Select(true);
                (Manager.GetWindow(UIWindow.DownPanel) as UIDownPanelWindow).ShowSelectSofaVariants(sofaEntry);
                Manager.ShowButtonInfo(_selectedSofa);
            }
        }
    }

    private bool UserCanDeleteSofaProduct(ProjectData currentProject) // можно ли удалить продукт
    {
        bool userCanDelete = Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames.deleteProduct);
        bool projectCanDelete = currentProject.PermissionsList.CheckPermission(Session.PermissionsNames.deleteProduct);
        // Either source is enough: the user's permission list or the project's.
        return userCanDelete || projectCanDelete;
    }

    private bool IsVariantSofa(SofaEntry first, SofaEntry second)
    {
        // Two entries are treated as variants of one sofa when GetNameAndBundle returns equal
        // values.
        return first.GetNameAndBundle().Equals(second.GetNameAndBundle());
    }

    public override void FilterItems(string searchTitle, FilterSofaStats filter)
    {
        int visibleItemsCount = 0;
        foreach (var sofaTile in _sofasTiles)
        {
            bool isVisible = true;
            // The search is a case-insensitive substring match: "corn" matches "Corner Sofa".
            if (searchTitle != string.Empty)
            {
                isVisible = isVisible && sofaTile.Key.name.ToLower().Contains(searchTitle.ToLower());
            }

            if (filter.maker != null)
            {
                // A maker filter matches on either the manufacturer's name or the entry's
                // manufacturerId.
                isVisible = isVisible && (filter.maker.Contains(sofaTile.Key.Manufacturer?.name) || filter.maker.Contains(sofaTile.Key.manufacturerId));
            }

            isVisible = CheckFilter(isVisible, filter.type, sofaTile.Key.typeOfFurniture);
            isVisible = CheckFilter(isVisible, filter.furniture_form, sofaTile.Key.furniture_form);
            isVisible = CheckFilter(isVisible, filter.furniture_group, sofaTile.Key.furniture_group);
            isVisible = CheckFilter(isVisible, filter.furniture_style, sofaTile.Key.furniture_style);
            isVisible = CheckFilter(isVisible, filter.transformation_type, sofaTile.Key.transformation_type);
            if (isVisible) 
            {
                visibleItemsCount++;
            }

            sofaTile.Value.gameObject.SetActive(isVisible);
        }

        // Row views and layout are refreshed after every visibility change; the not-found panel
        // shows only when no tile matched.
        UpdateViewLines();
        if (_notFoundContainer != null)
        {
            _notFoundContainer.SetActive(visibleItemsCount == 0);
        }

        if (_textTitle != null)
        {
            _textTitle.gameObject.SetActive(visibleItemsCount != 0);
        }
    }

    /// <summary>
    /// A null list means the field has no filter. Otherwise the field must contain at least one
    /// entry, case-insensitively, and a false value coming in stays false. Example:
    /// ["corner","bed"] against "Corner sofa" passes, because "corner sofa" contains "corner". An
    /// empty, non-null list fails every tile.
    /// </summary>
    private bool CheckFilter(bool value, List<string> filterStrings, string sofaField)
    {
        if (filterStrings != null)
        {
            bool isOk = false;
            foreach (var filterString in filterStrings)
            {
                if (sofaField.ToLower().Contains(filterString.ToLower()))
                {
                    isOk = true;
                    break;
                }
            }

            value &= isOk;
        }
        return value;
    }

    //---window line manufacture---//
    private void UpdateViewLines()
    {
        if (_listManufacture != null)
        {
            foreach (SofaLineManufacture i in _listManufacture)
            {
                i.UpdateView();
            }
        }

        DelayCanvasUpdate(); 
    }

    private async void DelayCanvasUpdate() // костыль: асинхронный обход проблемы, когда ContentSizeFitter пересчитывает высоту не верно
    {
        // Waits one Update, turns the fitter off, waits another Update and turns it back on, which
        // makes it measure again after the rows have updated.
        await UniRx.Async.UniTask.Yield(UniRx.Async.PlayerLoopTiming.Update);
        ContentSizeFitter filter = _tilesContainer.GetComponent<ContentSizeFitter>();
        filter.enabled = false;
        await UniRx.Async.UniTask.Yield(UniRx.Async.PlayerLoopTiming.Update);
        filter.enabled = true;
    }
    //---window line manufacture---//
}
