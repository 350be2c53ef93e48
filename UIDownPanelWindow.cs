/*
 * Runs a tabbed bottom panel that shows sofa and fabric items in several views: favorites, watched
 * items, applied fabrics, a catalog of fabric collections, sofa model variants, sofas that use the
 * current collection's fabrics, and local fabrics. A tab click or a SwitchToTab call first writes
 * _activeTab and then calls that tab's filling method. Each filling method returns early unless
 * _activeTab matches its own tab, so session and global events that reach several handlers only
 * redraw the tab on screen. The filling methods choose the visible item containers through
 * ShowContentContainers, fill them from DataContainer and SessionInfo, and place the separator
 * between two containers. Catalog filtering has two modes: whole collection tiles, or single
 * fabric tiles when a color filter is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using Controllers;
using DefaultNamespace;
using FileExtension.sdk.Tools;
using Session;
using UniRx.Async;
using UnityEngine;
using Windows.DownPanel;
using CollectionsUtils = PelraTro.SelteVelCore.CollectionsUtils;
using SofaEntry = PelraTro.SelteVelCore.Data.Entry.SofaEntry;
using SofaEntryTools = PelraTro.SelteVelCore.Data.Entry.SofaEntryTools;
using PelraTro.SelteVelCore;

public class UIDownPanelWindow : UIAbstractWindow, IWindowAnimation
{
    /// <summary>
    /// The content currently displayed. Each filling method compares against this value to decide
    /// whether to redraw.
    /// </summary>
    public enum ActiveTab
    {
        Watched,
        Favorite,
        Applied,
        Catalog,
        SofaVariants,
        FabricSofaVariants,
        LocalFabrics,
    }

    /// <summary>
    /// Sets of tab buttons that SetShowedTabs makes visible. Each set also selects a default tab.
    /// </summary>
    public enum ShownTabs
    {
        All,
        Short,
        SofaWindowVariants,
        FabricWindow,
        LocalFabrics,
    }

    public override int displayOrderPriority => 170;

    /// <summary>
    /// Sits between the two containers that some tabs show side by side. ShowContentContainers
    /// hides it, so tabs with two containers show it again afterwards.
    /// </summary>
    [SerializeField] private SeparatorAnimatorDownPanel _separatorAnimator;
    
    /// <summary>
    /// Its "isShow" bool is the only record of whether the panel is open. SwitchVisibility,
    /// SetVisibility and GetPanelVisibility all read or write it.
    /// </summary>
    [SerializeField] private Animator _animator;
    /// <summary>
    /// Its width gives the scale factor in ShowWindow, and its position and height give the mouse
    /// threshold in FixedUpdate.
    /// </summary>
    [SerializeField] private RectTransform _panel;
    [SerializeField] private GameObject _loadingBar;

    [Header("Containers")]
    [SerializeField] private SofasItemsContainer _sofasItemsContainer;
    [SerializeField] private SofasItemsContainer _sofasVariantItemsContainer;
    [SerializeField] private FabricItemsContainer _fabricItemsContainer;
    [SerializeField] private AppliedTilesItemsContainer _appliedTilesItemsContainer;
    [SerializeField] private CatalogTilesContainer _catalogTilesContainer;
    [SerializeField] private SameItemsContainer _sameItemsContainer;
    [SerializeField] private FabricItemsContainer _localFabricItemsContainer;
    [SerializeField] private Transform _spaceSofaVariantsTab;

    [Header("Tabs")] 
    [SerializeField] private UITabSelector _tabSelector;

    [SerializeField] UITab _catalogTab;
    [SerializeField] UITab _appliedTab;
    [SerializeField] UITab _favoriteTab;
    [SerializeField] UITab _seeingTab; 
    [SerializeField] private UITab _localFabricsTab;
    [SerializeField] private UITab _sofaVariantsTab;
    [SerializeField] private UITab _fabricSofasVariantsTab;

    /// <summary>
    /// The catalog collection tile that is currently expanded. SetApplied and SetCatalog collapse
    /// it before they swap the panel content.
    /// </summary>
    [HideInInspector]public UIFabricCollectionTile SelectedCollectionTile;
    
    /// <summary>
    /// Written before any filling method is called, because those methods return without drawing
    /// when it does not match their tab. Init starts it at Favorite.
    /// </summary>
    private ActiveTab _activeTab;
    /// <summary>
    /// The panel width divided by the screen width, set in ShowWindow. Until that runs it is zero,
    /// so the FixedUpdate test compares 0 with the panel's top edge.
    /// </summary>
    private float _scaleFactor;
    /// <summary>
    /// The id and name of the last sofa whose variants were shown. TryGetOtherVariant uses them
    /// when ShowSelectSofaVariants gets no sofa, and falls back to the name once the id is gone
    /// from DataContainer.Sofas.
    /// </summary>
    private string _oldSelectSofaId;
    private string _oldNameSofa;
    /// <summary>
    /// Built by SetCatalog and reused by FilterCatalogItemsAsync when it rebuilds tiles in the
    /// other mode. It stays null until SetCatalog has run.
    /// </summary>
    private List<FabricEntry> catalogFabricsList;
    /// <summary>
    /// The collections grouped from catalogFabricsList. FilterCatalogFabricOnly uses them to find
    /// the collection of a single fabric tile, and skips that lookup while this is null.
    /// </summary>
    private HashSet<CollectionEntry> catalogCollections;
    /// <summary>
    /// One tile per collection, filled by the catalog container. Old tiles are destroyed and the
    /// map is cleared before each rebuild, so entries never pile up across rebuilds.
    /// </summary>
    private Dictionary<CollectionEntry, UIFabricCollectionTile> _collectionTiles = new Dictionary<CollectionEntry, UIFabricCollectionTile>();

    /// <summary>
    /// Handed to the catalog container as its loading callback in SetCatalog.
    /// </summary>
    private void ShowLoadingBar(bool isShow)
    {
        _loadingBar.SetActive(isShow);
    }

    /// <summary>
    /// Handed to the catalog container so that it can show or hide the companion container.
    /// </summary>
    private void SwitchSameItemsContainer(bool isShow)
    {
        _sameItemsContainer.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// Hides the companion container, starts on the Favorite tab and wires each tab button so that
    /// it writes _activeTab, opens the panel and fills the tab. The Catalog button only opens the
    /// filter side panel; SetCatalog itself runs from SwitchToTab.
    /// </summary>
    public override void Init(MenuManager manager)
    {
        base.Init(manager);
        _sameItemsContainer.gameObject.SetActive(false);

        HideCompanions();

        // This must come before SetFavorite, which returns unless Favorite is the active tab.
        _activeTab = ActiveTab.Favorite;
        SetFavorite();

        // Each click handler sets the tab before its filling method, for the same reason as in the
        // startup sequence above.
        _favoriteTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.Favorite;
            SetVisibility(true);
            SetFavorite();
        });

        _localFabricsTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.LocalFabrics;
            SetVisibility(true);
            SetLocalFabrics();
        });

        _seeingTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.Watched;
            SetVisibility(true);
            SetWatched();
        });
        _appliedTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.Applied;
            SetVisibility(true);
            SetApplied(Session.SessionInfo.CurrentSofa);
        });
        _catalogTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.Catalog;
            SetVisibility(true);
            Manager.ActionSetSidePanel(SidePanelName.FilterWindow, true);
        });

        _sofaVariantsTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.SofaVariants;
            SetVisibility(true);
            SetSofaVariants();
        });
        _fabricSofasVariantsTab.tabButton.onClick.AddListener(() =>
        {
            _activeTab = ActiveTab.FabricSofaVariants;
            SetVisibility(true);
            SetFabricVariantsAsync();
        });

        // The handlers check _activeTab themselves. SetApplied and SetAppliedInCatalog share one
        // material event, and only the one that matches the active tab does any work. OnDestroy
        // must remove exactly these four subscriptions.
        Session.SessionInfo.onWatchedListUpdate += UpdateWatch;
        Session.SessionInfo.onFavoriteListUpdate += SetFavorite;
        GlobalEvents.SofaMaterialUpdatedAction += SetApplied;
        GlobalEvents.SofaMaterialUpdatedAction += SetAppliedInCatalog;
        
    }

    /// <summary>
    /// Removes the four handlers added in Init, so the session and global events no longer hold
    /// delegates that point at this destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        Session.SessionInfo.onWatchedListUpdate -= UpdateWatch;
        Session.SessionInfo.onFavoriteListUpdate -= SetFavorite;
        GlobalEvents.SofaMaterialUpdatedAction -= SetApplied;
        GlobalEvents.SofaMaterialUpdatedAction -= SetAppliedInCatalog;
    }

    /// <summary>
    /// Empties both sofa containers, the one for global variants and the one for local variants.
    /// </summary>
    public void DeleteAllSofaItems()
    {
        _sofasItemsContainer.DeleteAllItem();
        _sofasVariantItemsContainer.DeleteAllItem();
    }

    /// <summary>
    /// True only when the product description window exists and is showing. ShowSelectSofaVariants
    /// uses it to keep the panel closed over that window.
    /// </summary>
    private bool IsShowDescriptionWindow()
    {
        Windows.DescriptionWindow.Description.UIDescriptionProductWindow descWindow = Manager.GetWindow<Windows.DescriptionWindow.Description.UIDescriptionProductWindow>(UIWindow.DescriptionWindow_desc);
        return descWindow != null && descWindow.IsShow();
    }

    /// <summary>
    /// Shows the model variants of a sofa, with global variants in the left container and local
    /// variants in the right. The sofa comes from the argument. Otherwise it is the session's
    /// current sofa, used only while the filter window is open. Failing that, TryGetOtherVariant
    /// re-finds the last sofa shown. If no sofa is found, both containers show placeholder text.
    /// </summary>
    public void ShowSelectSofaVariants(SofaEntry sofaMain = null)
    {
        if (!Manager.IsWindowShown(UIWindow.FilterWindow))
        {
            // When the tab changes, SetShowedTabs re-enters this method once through
            // SetSofaVariants with no argument. By then _activeTab is already SofaVariants, so
            // that nested call does not recurse again. The outer call then redraws with its own
            // sofa.
            SetShowedTabs(ShownTabs.SofaWindowVariants);
            SetVisibility(!IsShowDescriptionWindow());
        }
        else
        {
            HideFilter();
        }

        // Unity cannot start a coroutine on an inactive object, so resizing is skipped while the
        // window is inactive.
        if (isActiveAndEnabled)
        {
            StartCoroutine(UpdatePanelSizes());
        }
        
        ShowContentContainers(_sofasItemsContainer, _sofasVariantItemsContainer);
        _separatorAnimator.Show();
        _separatorAnimator.SetItems(_sofasItemsContainer.transform, _sofasVariantItemsContainer.transform, SeparatorAnimatorDownPanel.Status.Center);
        
        if (sofaMain == null && Session.SessionInfo.CurrentSofa != null && Manager.IsWindowShown(UIWindow.FilterWindow))
        {
            sofaMain = Session.SessionInfo.CurrentSofa;
        }

        if (sofaMain == null)
        {
            sofaMain = TryGetOtherVariant();
        }

        if(sofaMain == null)
        {
            _sofasItemsContainer.ShowItemsEmpty(DatabaseUI.Instance.placeholderSofaGlobalVariantsText);
            _sofasItemsContainer.ShowLabel(true);

            _sofasVariantItemsContainer.ShowItemsEmpty(DatabaseUI.Instance.placeholderSofaLocalVariantsText);
            _sofasVariantItemsContainer.ShowLabel(true);
        }
        else
        {
            // These are stored so that a later call with no argument, such as the one in the
            // delete callback below, can find the same sofa again.
            _oldSelectSofaId = sofaMain.id;
            _oldNameSofa = sofaMain.name;
            // After a delete: if the deleted sofa has the current sofa's product id, the
            // configurator window opens and the sofas side window leaves the stack. Otherwise the
            // variants are redrawn through TryGetOtherVariant. For example, if the deleted entry
            // was the stored id, the id lookup fails and the name lookup picks a remaining
            // variant.
            SetSofasInVariantsPanels(sofaMain.GetAllModelVariants(), currentSofa =>
            {
                if(currentSofa.productId == Session.SessionInfo.CurrentSofa?.productId)
                {
                    Manager.ShowWindow(UIWindow.ConfiguratorSofaWindow, true, true);
                    Manager.RemoveWindowFromStack(UIWindow.SofasSideWindow);
                }
                else
                {
                    ShowSelectSofaVariants();
                }
            });
        }

    }

    /// <summary>
    /// Lists the sofas of the current project that use any fabric of the current collection. It
    /// returns when there is no collection or when another tab is active.
    /// </summary>
    private async void SetFabricVariantsAsync()
    {
        if(SessionInfo.CurrentCollection == null)
        {
            return;
        }

        if(_activeTab != ActiveTab.FabricSofaVariants)
        {
            return;
        }
        
        SetVisibility(true);
        ShowContentContainers(_sofasItemsContainer, _sofasVariantItemsContainer);
        _separatorAnimator.Show();

        _separatorAnimator.SetItems(_sofasItemsContainer.transform, _sofasVariantItemsContainer.transform, SeparatorAnimatorDownPanel.Status.Center);

        // Both containers are emptied before the disk read is awaited, so tiles from the previous
        // view are not shown while loading.
        _sofasItemsContainer.ShowItemsEmpty(null);
        _sofasVariantItemsContainer.ShowItemsEmpty(null);

        await DataContainer.Sofas.ReadFromDiskAsync();

        // A hash set of the collection's fabric ids makes each part check a single lookup instead
        // of a scan of the list.
        HashSet<string> collectionFabricProductId = new HashSet<string>();

        foreach(string productId in SessionInfo.CurrentCollection.fabricProductId)
        {
            collectionFabricProductId.Add(productId);
        }

        List<SofaEntry> sofasList = DataContainerExtension.GetSofasOnlyCurrentProject();
        List<SofaEntry> _variantsSofas = new List<SofaEntry>(1000);

        // A sofa is added at its first part whose fabric belongs to the collection, and the break
        // keeps it from being added twice. Sofas with null parts, and null parts themselves, are
        // skipped.
        foreach(SofaEntry sofaEntry in sofasList)
        {
            if(sofaEntry.parts != null)
            {
                foreach(SofaEntry.SofaPart sofaPart in sofaEntry.parts)
                {
                    if(sofaPart != null && collectionFabricProductId.Contains(sofaPart.fabricId))
                    {
                        _variantsSofas.Add(sofaEntry);
                        break;
                    }
                }
            }
        }
        
        // Global variants are sorted first before SetSofasInVariantsPanels splits them. Deleting a
        // sofa reruns this whole method.
        SetSofasInVariantsPanels(SofaEntryTools.SortSofasFirstGlobalVariants(_variantsSofas), currentSofa =>
        {
            SetFabricVariantsAsync();
        });
        
    }

    /// <summary>
    /// Shows only local fabrics in a single container. When there are none it returns before
    /// touching anything, so the current content stays on screen.
    /// </summary>
    private void SetLocalFabrics()
    {
        if (_activeTab != ActiveTab.LocalFabrics)
        {
            return;
        }
        
        IEnumerable<FabricEntry> fabrics = DataContainer.GetOnlyLocalFabrics();

        if (fabrics.Empty())
        {
            return;
        }
        
        HideFilter();

        ShowContentContainers(_localFabricItemsContainer);
        // Tiles in this container get no click action.
        _localFabricItemsContainer.OnClickTile = null;

        _localFabricItemsContainer.ShowItems(
            fabrics.ToArray(),
            "",
            true
        );
        _separatorAnimator.Hide();
    }

    /// <summary>
    /// Closes the filter side panel, but only when it is open.
    /// </summary>
    private void HideFilter()
    {
        if (Manager.IsWindowShown(UIWindow.FilterWindow))
        {
            Manager.ActionSetSidePanel(SidePanelName.FilterWindow, false);
        }
    }

    /// <summary>
    /// A change to the watched list can affect both the watched tab and the variants tab. Each call
    /// below does nothing unless its own tab is active.
    /// </summary>
    private void UpdateWatch()
    {
        SetWatched();
        SetSofaVariants();
    }
    
    /// <summary>
    /// Shows watched fabrics on the left and watched sofas on the right, limited to the current
    /// project's content. Sofa tiles keep the favorite toggle but have no delete button, and fabric
    /// tiles have no click action.
    /// </summary>
    private void SetWatched()
    {
        if (_activeTab != ActiveTab.Watched)
        {
            return;
        }

        ShowContentContainers(_fabricItemsContainer, _sofasItemsContainer);
        HideFilter();

        var handler = CreateHandleTileItemActions();
        handler.displayDeleteButton = false;
        
        HashSet<FabricEntry> fabricWatched = GetFabricProducts(SessionInfo.WatchedFabrics, true);
        var sofaWatched = GetSofasProducts(SessionInfo.WatchedSofas, true);

        _fabricItemsContainer.ShowItems(fabricWatched,DatabaseUI.Instance.placeholderFabricWatchedText, true); 
        _fabricItemsContainer.OnClickTile = null;

        _sofasItemsContainer.ShowItems(sofaWatched, handler, DatabaseUI.Instance.placeholderSofaWatchedText); 
        _separatorAnimator.Show();
        
        _separatorAnimator.SetItems(_fabricItemsContainer.transform, _sofasItemsContainer.transform, SeparatorAnimatorDownPanel.Status.Center);

        _sofasItemsContainer.ShowLabel(false);
    }
    
    /// <summary>
    /// Opens the full item window and, when the tile's fabric id is found in DataContainer.Fabrics,
    /// sets the clicked collection and that fabric on it. If the fabric is not found, the window
    /// stays open without a collection.
    /// </summary>
    private void OpenTileFabrics(UIFabricCollectionTile fabricCollection, UIItemDraggableTile tile)
    {
        MenuManager.Instance.ShowWindow(UIWindow.FabricItemWindow, true, true);

        var fabric = DataContainer.Fabrics.GetValueOrDefault(tile.fabricProductId.ToString());

        if (fabric != null)
        {
            (MenuManager.Instance.GetWindow(UIWindow.FabricItemWindow) as UIFullItemWindow).SetCollection(
                fabricCollection.GetCollection(), fabric);
        }
    }

    /// <summary>
    /// The pending favorites redraw. SetFavorite starts a new run only after this one completes.
    /// Favorite events that arrive while a run is waiting are dropped, yet still take effect,
    /// because the run reads the session only after its wait.
    /// </summary>
    private UniTask _isRunTaskSetFavoriteAsync;

    private void SetFavorite()
    {
        if (_activeTab != ActiveTab.Favorite)
        {
            return;
        }

        if (!_isRunTaskSetFavoriteAsync.IsCompleted)
        {
            return;
        }

        _isRunTaskSetFavoriteAsync = SetFavoriteAsync();
    }

    /// <summary>
    /// Waits 0.1 s, then fills favorites. Fabrics are limited to the project only while the filter
    /// window is open, and only fabrics that have textures are kept. A sofa is kept when its
    /// product id or its clone variant product id is project content. Deleting a sofa tile calls
    /// SetFavorite again.
    /// </summary>
    private async UniTask SetFavoriteAsync()
    {
        await Awaiters.Seconds(.1f);

        ShowContentContainers(_fabricItemsContainer, _sofasItemsContainer);
        HideFilter();
        
        bool onlyProjectFabrics = Manager.IsWindowShown(UIWindow.FilterWindow);
        FabricEntry[] fabrics = GetFabricProducts(SessionInfo.FavoriteFabrics, 
                    onlyProjectFabrics)
                .Where(x => x.texturesStorage.Any())
                .ToArray();
        
        _fabricItemsContainer.ShowItems(fabrics, 
            DatabaseUI.Instance.placeholderFabricFavoriteText,false); 
        
        _fabricItemsContainer.SetIsFavorites();
        _fabricItemsContainer.FilterDoubles();
        _fabricItemsContainer.ShowButtonClearAllFavorites();
        
        // Clicking a favorite fabric opens it in the full item window together with its collection
        // tile.
        _fabricItemsContainer.OnClickTile = OpenTileFabrics;

        SofaEntry[] sofas = SessionInfo.FavoriteSofas.Values
            .Where(x=> 
                SessionInfo.CurrentProject.IsContentProduct(x.productId)
                || SessionInfo.CurrentProject.IsContentProduct(x.cloneVariantProductId)
            ).ToArray();
        
        SofaTileItemActionHandler handler = CreateHandleTileItemActions(entry =>
        {
            SetFavorite();
        });
        _sofasItemsContainer.ShowItems(sofas, handler, 
            DatabaseUI.Instance.placeholderSofaFavoriteText);
        _sofasItemsContainer.ShowButtonClearAllFavorites();
        _sofasItemsContainer.ShowLabel(false);
        
        _separatorAnimator.Show();
        _separatorAnimator.SetItems(_fabricItemsContainer.transform, _sofasItemsContainer.transform, SeparatorAnimatorDownPanel.Status.Center);
    }

    /// <summary>
    /// Matches the material event's signature. It collapses any expanded collection tile, resizes,
    /// and shows the applied tiles of the given sofa.
    /// </summary>
    private void SetApplied(SofaEntry sofa)
    {
        if (_activeTab != ActiveTab.Applied)
        {
            return;
        }

        if (SelectedCollectionTile != null)
        {
            SelectedCollectionTile.CollapseTile(_catalogTilesContainer.GetContent());
        }
        if (isActiveAndEnabled)
        {
            StartCoroutine(UpdatePanelSizes());
        }

        ShowContentContainers(_appliedTilesItemsContainer);
        HideFilter();
        _appliedTilesItemsContainer.ShowItems(sofa);
    }

    /// <summary>
    /// Keeps the applied marks on the catalog tiles in step when a sofa's material changes while
    /// the catalog is open.
    /// </summary>
    private void SetAppliedInCatalog(SofaEntry sofa)
    {
        if (_activeTab != ActiveTab.Catalog)
        {
            return;
        }
        
        _catalogTilesContainer.UpdateAppliedFabrics(_collectionTiles, SessionInfo.CurrentSofa);
    }

    /// <summary>
    /// Rebuilds the catalog. It destroys the old tiles and collects the collection of each project
    /// product, skipping ids missing from DataContainer.Collections. It keeps fabrics that are
    /// non-null, shown, shown by textures and project content, groups them into collections, waits
    /// a frame, then builds tiles and marks the applied fabrics.
    /// </summary>
    private async void SetCatalog()
    {
        if (_activeTab != ActiveTab.Catalog)
        {
            return;
        }

        if (SelectedCollectionTile != null)
        {
            SelectedCollectionTile.CollapseTile(_appliedTilesItemsContainer.GetContent());
        }
        if (isActiveAndEnabled)
        {
            StartCoroutine(UpdatePanelSizes());
        }
        ShowContentContainers(_catalogTilesContainer);
        Manager.ActionSetSidePanel(SidePanelName.FilterWindow, true);
        Manager.ActionFilterContent();

        foreach (var item in _collectionTiles)
        {
            // Unity's Destroy takes effect only after the current frame, so the tile is hidden
            // first to take it off screen at once.
            item.Value.gameObject.Hide();
            Destroy(item.Value.gameObject);
        }

        _collectionTiles.Clear();

        _catalogTilesContainer.onShowLoadingBar = ShowLoadingBar;
        _catalogTilesContainer.onSameContanerShow = SwitchSameItemsContainer;

        catalogFabricsList = new List<FabricEntry>();
        List<CollectionEntry> fromProductCollections = new List<CollectionEntry>();

        foreach (var product in SessionInfo.CurrentProject.Products)
        {
            var safeEnumerable = DataContainer.Collections.GetValueOrDefault(product.ToString());
            
            if (safeEnumerable != null)
            {
                fromProductCollections.Add(safeEnumerable);
            }
        }
        
        foreach (var enumerable in fromProductCollections)
        {
            foreach (var fabric in enumerable.Fabrics)
            {
                if (fabric != null && fabric.IsShow)
                {
                    if (fabric.IsShowByTextures && SessionInfo.CurrentProject.IsContentProduct(fabric.productId))
                    {
                        catalogFabricsList.Add(fabric);
                    }
                }
            }   
        }
        
       catalogCollections = CollectionsUtils.GetCollectionsByFabricsBySaved(catalogFabricsList, true);

       // A set color filter switches the container to one tile per fabric instead of one per
       // collection.
       bool onlyFabrics = SessionInfo.CurrentFabricFilter.color!=null;

       await Awaiters.NextFrame;

        _catalogTilesContainer.ShowItems(_collectionTiles, catalogFabricsList, catalogCollections,onlyFabrics);
        _catalogTilesContainer.UpdateAppliedFabrics(_collectionTiles, SessionInfo.CurrentSofa);
    }

    /// <summary>
    /// Builds the action handler shared by sofa tiles. Delete goes through DeleteSofaUtil with the
    /// entry's local-variant flag and id, and runs the optional callback when that finishes. The
    /// favorite toggle adds or removes the session favorite. Whether the delete button shows is
    /// decided per entry.
    /// </summary>
    private SofaTileItemActionHandler CreateHandleTileItemActions(Action<SofaEntry> onAfterDeleteAction = null)
    {
        return new SofaTileItemActionHandler
        {
            enableFavorite = true,
            displayDeleteButton = true,
            deleteAction = (entry, b) =>
            {
                DeleteSofaUtil.TryDeleteSofa(
                    entry.IsLocalVariant, entry, entry.id, ()=>
                    {
                        onAfterDeleteAction?.Invoke(entry);
                    }
                );
            },
            favoriteAction = (entry, state) =>
            {
                if (state)
                {
                    SessionInfo.AddFavoriteSofa(entry);
                }
                else
                {
                    SessionInfo.RemoveFavoriteSofa(entry);
                }
            },
            onIsShowDeleteButton = IsShowDeleteButtonModel
        };
    }

    /// <summary>
    /// A local variant shows the button with the delete_local_variants permission. An entry with a
    /// parent id shows it when deleteProduct is granted. Any other entry never shows it.
    /// </summary>
    private bool IsShowDeleteButtonModel(SofaEntry entry)
    {
        PermissionsList currentPermissions = SessionInfo.UserData.PermissionsList;

        if (entry.IsLocalVariant)
        {
            return currentPermissions.CheckPermission(PermissionsNames.delete_local_variants);
        }
        else if (entry.IsContainParentId())
        {
            currentPermissions.CheckPermission(PermissionsNames.client_delete_models);
            return currentPermissions.CheckPermission(PermissionsNames.deleteProduct);
        }
        return false;
    }

    /// <summary>
    /// Splits the list into global and local variants, keyed by id. Dictionary.Add throws on a
    /// repeated id, so the ids must be unique. A local variant with a clone source is kept only
    /// while that source id is still in DataContainer.Sofas. For example, a variant cloned from a
    /// removed product is dropped.
    /// </summary>
    private void SetSofasInVariantsPanels(List<SofaEntry> sofasList, Action<SofaEntry> onAfterDeleteAction)
    {
        var globalVariants = new Dictionary<string, SofaEntry>();
        var localVariants = new Dictionary<string, SofaEntry>();

        foreach (SofaEntry sofaEntry in sofasList)
        {
            if (sofaEntry.IsLocalVariant)
            {
                if (sofaEntry.cloneVariantProductId.HasValue)
                {
                    if (DataContainer.Sofas.ContainsKey(sofaEntry.cloneVariantProductId.Value.ToString()))
                    {
                        localVariants.Add(sofaEntry.id, sofaEntry);
                    }
                }
                else
                {
                    localVariants.Add(sofaEntry.id, sofaEntry);
                }
            }
            else
            {
                globalVariants.Add(sofaEntry.id, sofaEntry);
            }
        }
        
        // One handler, carrying the caller's delete callback, serves both containers.
        var handler = CreateHandleTileItemActions(onAfterDeleteAction);

        _sofasItemsContainer.ShowItems(globalVariants.Values, handler, DatabaseUI.Instance.placeholderSofaGlobalVariantsText);
        _sofasItemsContainer.ShowLabel(true);

        _sofasVariantItemsContainer.ShowItems(localVariants.Values, handler, DatabaseUI.Instance.placeholderSofaLocalVariantsText);
        _sofasVariantItemsContainer.ShowLabel(true);
    }
    
    /// <summary>
    /// Returns the sofa stored by the id in _oldSelectSofaId, or null if none was stored. If the id
    /// is gone, it looks up _oldNameSofa among the grouped variants, starts with the first entry
    /// and replaces it with the first non-local one. With local A then global B under that name, B
    /// is chosen.
    /// </summary>
    private SofaEntry TryGetOtherVariant()
    {
        SofaEntry variant = null;

        if (_oldSelectSofaId != null)
        {
            if (DataContainer.Sofas.TryGetValue(_oldSelectSofaId, out var sofaEntry))
            {
                variant = sofaEntry;
            }
            else
            {
                var sofasVariants = DataContainer.Sofas.GetSofasVariants();

                if (sofasVariants.TryGetValue(_oldNameSofa, out var entryVariant))
                {
                    variant = entryVariant.First();

                    foreach (var sofa in entryVariant)
                    {
                        if (!sofa.IsLocalVariant)
                        {
                            variant = sofa;
                            break;
                        }
                    }
                }
            }
        }

        return variant;
    }
    
    /// <summary>
    /// Resolves the current project's product ids in the given collection to sofa entries. Unknown
    /// ids are skipped, and with onlyInProject only project content is kept. The hash set drops
    /// repeated entries.
    /// </summary>
    private ICollection<SofaEntry> GetSofasProducts(ProductByProjectCollection collections,
                bool onlyInProject = false)
        {
            HashSet<string> products = collections.GetProductsByProject(SessionInfo.CurrentProjectId);
            ProjectData currentProject = SessionInfo.CurrentProject;
            HashSet<SofaEntry> sofas = new HashSet<SofaEntry>();

            foreach (string product in products)
            {
                var safeEntry = DataContainer.Sofas.GetValueOrDefault(product);
                if(safeEntry != null)
                {
                    if(onlyInProject)
                    {
                        if(currentProject.IsContentProduct(safeEntry.productId))
                        {
                            sofas.Add(safeEntry);
                        }
                    }
                    else
                    {
                        sofas.Add(safeEntry);
                    }
                }
            }
            return sofas;
        }
        
        /// <summary>
        /// The same resolution as GetSofasProducts, but against DataContainer.Fabrics.
        /// </summary>
        private HashSet<FabricEntry> GetFabricProducts(ProductByProjectCollection collections,
        bool onlyInProject = false)
        {
            HashSet<string> products = collections.GetProductsByProject(SessionInfo.CurrentProjectId);
            ProjectData currentProject = SessionInfo.CurrentProject;
            HashSet<FabricEntry> fabrics = new HashSet<FabricEntry>();

            foreach (string product in products)
            {
                var safeEntry = DataContainer.Fabrics.GetValueOrDefault(product);
                if(safeEntry != null)
                {
                    if(onlyInProject)
                    {
                        if(currentProject.IsContentProduct(safeEntry.productId))
                        {
                            fabrics.Add(safeEntry);
                        }
                    }
                    else
                    {
                        fabrics.Add(safeEntry);
                    }
                }
            }
            return fabrics;
        }
        
        #region Sofa            
        
    /// <summary>
    /// Redraws the variants of the stored or current sofa, but only when the variants tab is
    /// active.
    /// </summary>
    private void SetSofaVariants()
    {
        if (_activeTab != ActiveTab.SofaVariants)
        {
            return;
        }
        ShowSelectSofaVariants();
    }
    #endregion Sofa


    /// <summary>
    /// Computes the factor that turns mouse pixels into panel units. A panel 1920 wide on a 960
    /// pixel screen gives 2.
    /// </summary>
    public override void ShowWindow()
    {
        base.ShowWindow();
        _scaleFactor = _panel.rect.width / Screen.width;
    }

    /// <summary>
    /// Sofa painting responds only while the scaled mouse height is above the panel's top edge.
    /// With a factor of 2, an anchored y of 100 and a height of 300, the threshold is 250, so a
    /// mouse y of 130 scales to 260 and painting is allowed.
    /// </summary>
    private void FixedUpdate()
    {
        UISofaPainting.IsInteractable = (Input.mousePosition.y * _scaleFactor) >
                                        _panel.anchoredPosition.y + _panel.sizeDelta.y / 2;
    }

    /// <summary>
    /// Flips the animator state and tells the manager to expand or shrink the container to match.
    /// </summary>
    public void SwitchVisibility()
    {
        bool isShow = !_animator.GetBool("isShow");
        _animator.SetBool("isShow", isShow);
        Manager.ActionExpandContainer(isShow);
    }

    public void SetVisibility(bool state)
    {
        _animator.SetBool("isShow", state);
        Manager.ActionExpandContainer(state);
    }

    public bool GetPanelVisibility()
    {
        return _animator.GetBool("isShow");
    }

    /// <summary>
    /// Hides every tab button and the spacer, so SetShowedTabs can then show only its chosen set.
    /// </summary>
    private void HideAllTabs()
    {
        HideTab(_catalogTab);
        HideTab(_appliedTab);
        HideTab(_favoriteTab);
        HideTab(_seeingTab);
        HideTab(_favoriteTab);
        
        HideTab(_fabricSofasVariantsTab);
        HideTab(_sofaVariantsTab);
        HideTab(_localFabricsTab);
        
        _spaceSofaVariantsTab.Hide();
    }

    private void HideTab(UITab tab)
    {
        tab.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// The tab is visible only when at least one local fabric exists, and its content is refreshed
    /// if it is the active tab.
    /// </summary>
    public void ShowLocalFabricTabsIfNeed()
    {
        _localFabricsTab.gameObject.SetActive(DataContainer.GetOnlyLocalFabrics().Any());

        if(_activeTab == ActiveTab.LocalFabrics)
        {
            SetLocalFabrics();
        }
    }
    
    /// <summary>
    /// Shows one set of tabs. All always selects Applied and redraws it. The other sets switch only
    /// when their default tab is not already active. For example, Short switches away from Watched
    /// to Favorite, even though Watched is visible in Short.
    /// </summary>
    public void SetShowedTabs(ShownTabs tabs)
    {
        HideAllTabs();
        
        switch (tabs)
        {
            case ShownTabs.All:
                _catalogTab.Show();
                _appliedTab.Show();
                _favoriteTab.Show();
                _seeingTab.Show();
                _sofaVariantsTab.Show();
                _spaceSofaVariantsTab.Show();
                
                _tabSelector.SelectTab(_appliedTab);
                _activeTab = ActiveTab.Applied;
                SetApplied(SessionInfo.CurrentSofa);
                
                ShowLocalFabricTabsIfNeed();
                
                break;
            case ShownTabs.Short:
                _favoriteTab.Show();
                _seeingTab.Show();
                
                if (_activeTab != ActiveTab.Favorite)
                {
                    _tabSelector.SelectTab(_favoriteTab);
                    _activeTab = ActiveTab.Favorite;
                    SetFavorite();
                }
                break;
            
            case ShownTabs.SofaWindowVariants:
                _favoriteTab.Show();
                _seeingTab.Show();
                _sofaVariantsTab.Show();
                
                if (_activeTab != ActiveTab.SofaVariants)
                {
                    _tabSelector.SelectTab(_sofaVariantsTab);
                    _activeTab = ActiveTab.SofaVariants;
                    SetSofaVariants();
                }
                
                break;
            
            case ShownTabs.FabricWindow:
                _favoriteTab.Show();
                _seeingTab.Show();
                _fabricSofasVariantsTab.Show();
                
                if(_activeTab != ActiveTab.FabricSofaVariants)
                {
                    _tabSelector.SelectTab(_fabricSofasVariantsTab);
                    _activeTab = ActiveTab.FabricSofaVariants;
                    SetFabricVariantsAsync();
                }
                
                break;
        }
    }

    /// <summary>
    /// Called from outside so that the fabric variants list refreshes only while it is showing.
    /// </summary>
    public void UpdateFabricSofaVariants()
    {
        if(_activeTab == ActiveTab.FabricSofaVariants)
        {
            SetFabricVariantsAsync();
        }
    }

    /// <summary>
    /// The delay is in seconds. A delay of zero still awaits before switching.
    /// </summary>
    public async void SwitchToTabDelayAsync(ActiveTab tab, float delay=0)
    {
        await Awaiters.Seconds(delay);
        SwitchToTab(tab);
    }
    
    /// <summary>
    /// Only Catalog, Favorite and Applied are filled and selected here. The other four tabs only
    /// update _activeTab, which leaves the content and the selected button as they were. _activeTab
    /// is set first so that the filling methods pass their checks.
    /// </summary>
    public void SwitchToTab(ActiveTab tab)
    {
        _activeTab = tab;

        switch (tab)
        {
            case ActiveTab.Catalog:
                SetCatalog();
                _tabSelector.SelectTab(_catalogTab);
                break;
            case ActiveTab.Favorite:
                SetFavorite();
                _tabSelector.SelectTab(_favoriteTab);
                break;
            case ActiveTab.Applied:
                SetApplied(Session.SessionInfo.CurrentSofa);
                _tabSelector.SelectTab(_appliedTab);
                break;
            case ActiveTab.Watched:
            case ActiveTab.SofaVariants:
            case ActiveTab.FabricSofaVariants:
            case ActiveTab.LocalFabrics:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(tab), tab, null);
        }
    }

    #region Companions

    /// <summary>
    /// Forwards the container's coroutine, so the caller has to run it with StartCoroutine.
    /// </summary>
    public IEnumerator SpawnCompanions(string fabricTitle, string[] companions)
    {

        yield return _sameItemsContainer.SpawnCompanions(fabricTitle, companions);
      
    }

    private void HideCompanions()
    {
        _sameItemsContainer.gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// Waits 0.04 s, then resizes each container in turn, each one after the previous resize
    /// finishes.
    /// </summary>
    public IEnumerator UpdatePanelSizes(Transform cell = null)
    {
        yield return new WaitForSeconds(.04f);
        yield return _catalogTilesContainer.UpdateContainerSize();
        yield return _appliedTilesItemsContainer.UpdateContainerSize();
        yield return _fabricItemsContainer.UpdateContainerSize();
        yield return _sofasItemsContainer.UpdateContainerSize();
        yield return _sofasVariantItemsContainer.UpdateContainerSize();
        yield return _localFabricItemsContainer.UpdateContainerSize();
    }

    /// <summary>
    /// Activates exactly the given containers out of the seven, and deactivates the rest. It then
    /// hides the companion container and the separator, so callers that need the separator show it
    /// afterwards.
    /// </summary>
    private void ShowContentContainers(params DownPanelContainerBase[] containers)
    {
        HashSet<DownPanelContainerBase> allContainers = new HashSet<DownPanelContainerBase>();
     
        allContainers.Add(_fabricItemsContainer);
        allContainers.Add(_sofasItemsContainer);
        allContainers.Add(_sofasVariantItemsContainer);
        allContainers.Add(_appliedTilesItemsContainer);
        allContainers.Add(_catalogTilesContainer);
        allContainers.Add(_sameItemsContainer);
        allContainers.Add(_localFabricItemsContainer);
        
        HashSet<DownPanelContainerBase> activeContainers = new HashSet<DownPanelContainerBase>(containers);

        foreach (var container in allContainers)
        {
            bool isActive = activeContainers.Contains(container);
            container.gameObject.SetActive(isActive);
        }

        _sameItemsContainer.Hide();
        _separatorAnimator.Hide();
    }


    #region catalog filter

    /// <summary>
    /// In the catalog this filters fabric or collection tiles. Any other tab applies the
    /// collection-level filter to the catalog tiles.
    /// </summary>
    public void FilterItems()
    {
        if (_activeTab == ActiveTab.Catalog)
        {
            FilterCatalogItemsAsync();
        }
        else
        {
            FilterItemsOther();
        }
    }

    /// <summary>
    /// If the color filter was added or removed since the tiles were built, the tiles are rebuilt
    /// in the other mode. For example, picking a color while collection tiles are shown rebuilds
    /// them as fabric tiles. It then waits 300 ms, filters, and resizes on the next frame.
    /// </summary>
    private async Task FilterCatalogItemsAsync()
    {
        bool onlyFabrics = SessionInfo.CurrentFabricFilter.color != null;

        if (_catalogTilesContainer.IsOnlyFabrics != onlyFabrics)
        {
            foreach (var item in _collectionTiles)
            {
                item.Value.gameObject.Hide();
                Destroy(item.Value.gameObject);
            }

            _collectionTiles.Clear();

            _catalogTilesContainer.ShowItems(_collectionTiles, catalogFabricsList, null, onlyFabrics);
            _catalogTilesContainer.UpdateAppliedFabrics(_collectionTiles, SessionInfo.CurrentSofa);
        }

        await UniTask.Delay(300);

        if (onlyFabrics)
        {
            FilterCatalogFabricOnly();
        }
        else
        {
            FilterItemsOther();
        }

        await Awaiters.NextFrame;
       StartCoroutine(UpdatePanelSizes());
    }

    /// <summary>
    /// Decides each fabric tile's visibility as the AND of every active criterion. Any exception
    /// during the checks, such as a fabric missing from DataContainer, hides the tile and logs its
    /// product id.
    /// </summary>
    private void FilterCatalogFabricOnly()
    {
        int activeItems = 0;

        foreach (KeyValuePair<CollectionEntry, UIFabricCollectionTile> collectionTile in _collectionTiles)
        {
            foreach (UIItemDraggableTile tile in collectionTile.Value.GetTiles())
            {
                bool status = true;
                var productId = tile.fabricProductId.ToString();
                
                var safeEntry = DataContainer.Fabrics.GetValueOrDefault(productId);
                try
                {
                    if (SessionInfo.CurrentFabricFilter.color != null)
                    {
                        var hasColors = false;
                        // A fabric passes if it has any selected color. With red and blue
                        // selected, a fabric with only blue passes.
                        foreach (var color in SessionInfo.CurrentFabricFilter.color)
                        {
                            if (safeEntry.colors.Contains(color))
                            {
                                hasColors = true;
                                break;
                            }
                        }
                        status &= hasColors;
                    }

                    
                    if (catalogCollections!=null)
                    {
                        // Сначала пытаемся найти коллекцию по текущему ID ткани
                        CollectionEntry validCollection = null;
                        // This takes the first collection whose fabric ids include the tile's id.
                        // When no collection matches, the collection, category and price checks
                        // are skipped for this tile.
                        foreach (CollectionEntry collectionEntry in catalogCollections)
                        {
                            if (collectionEntry.fabricProductId.Contains(productId))
                            {
                                validCollection = collectionEntry;
                                break;
                            }
                        }
                        
                        
                        
                        // Если коллекция найдена, используем её для фильтрации
                        if (validCollection != null)
                        {
                            if (SessionInfo.CurrentFabricFilter.collection != null)
                            {
                                status = status && SessionInfo.CurrentFabricFilter.collection.Contains(validCollection.name);
                            }
                      
                            status = status && CheckInCategoryOrPrice(validCollection);
                        }
                    }

                    // The Compare methods take a collection of fabrics, so the single fabric is
                    // wrapped in a list.
                    var fabrics = new List<FabricEntry>();
                    fabrics.Add(safeEntry);
                    
                    if (SessionInfo.CurrentFabricFilter.department != null)
                    {
                        status = status && SessionInfo.CompareDepartments(
                            SessionInfo.CurrentFabricFilter.department,  
                            fabrics);
                    }
                    if (SessionInfo.CurrentFabricFilter.design != null)
                    {
                        status = status && SessionInfo.CompareDesignType(
                            SessionInfo.CurrentFabricFilter.design,  
                            fabrics);
                    }
                    if (SessionInfo.CurrentFabricFilter.fabric != null)
                    {
                        status = status && SessionInfo.CompareFilterTypes(
                            SessionInfo.CurrentFabricFilter.fabric,  
                            fabrics);
                    }
 
                    if (SessionInfo.CurrentFabricFilter.available)
                    {
                        status = status && safeEntry.storeAvailable;
                    }

                    if (SessionInfo.CurrentFabricFilter.newTag)
                    {
                        status = status && safeEntry.IsNew;
                    }

                    if (SessionInfo.CurrentFabricFilter.easycleanTag)
                    {
                        status = status && safeEntry.IsEasyClean;
                    }

                    if (SessionInfo.CurrentFabricFilter.hitTag)
                    {
                        status = status && safeEntry.IsHit;
                    }

                    if (SessionInfo.CurrentFabricFilter.saleTag)
                    {
                        status = status && safeEntry.IsSale;
                    }
                    
                }
                catch (Exception e)
                {
                    status = false;
                    UnityEngine.Debug.LogException(new Exception(productId + " " + e.Message));
                }

                tile.gameObject.SetActive(status);

                if (status)
                {
                    activeItems++;
                }

            }
        }

    }
    
    /// <summary>
    /// Decides each collection tile's visibility as the AND of the active filters. These filters
    /// are checked against the collection's fabrics, availability and tags, and last against
    /// category or price.
    /// </summary>
    private void FilterItemsOther()
    {
        foreach (KeyValuePair<CollectionEntry, UIFabricCollectionTile> collectionTile in _collectionTiles)
        {
            bool status = true;

            if (SessionInfo.CurrentFabricFilter.collection != null)
            {
                status = status && SessionInfo.CurrentFabricFilter.collection.Contains(
                                          collectionTile.Key.name);
            }

            if (SessionInfo.CurrentFabricFilter.department != null)
            {
                status = status && SessionInfo.CompareDepartments(SessionInfo.CurrentFabricFilter.department,
                                          collectionTile.Key.Fabrics);
            }

            if (SessionInfo.CurrentFabricFilter.design != null)
            {
                status = status && SessionInfo.CompareDesignType(SessionInfo.CurrentFabricFilter.design,
                                          collectionTile.Key.Fabrics);
            }

            if (SessionInfo.CurrentFabricFilter.fabric != null)
            {
                status = status && SessionInfo.CompareFilterTypes(SessionInfo.CurrentFabricFilter.fabric,
                                          collectionTile.Key.Fabrics);
            }

            if (SessionInfo.CurrentFabricFilter.color != null)
            {
                status = status && SessionInfo.CompareFilterColors(SessionInfo.CurrentFabricFilter.color,
                                          collectionTile.Key.Fabrics);
            }


            if (SessionInfo.CurrentFabricFilter.available)
            {
                status = status && collectionTile.Key.IsAvailable;
            }

            if (SessionInfo.CurrentFabricFilter.newTag)
            {
                status = status && collectionTile.Key.IsContainTag(FabricTag.New);
            }

            if (SessionInfo.CurrentFabricFilter.easycleanTag)
            {
                status = status && collectionTile.Key.IsContainTag(FabricTag.EasyClean);
            }

            if (SessionInfo.CurrentFabricFilter.hitTag)
            {
                status = status && collectionTile.Key.IsContainTag(FabricTag.Hit);
            }

            if (SessionInfo.CurrentFabricFilter.saleTag)
            {
                status = status && collectionTile.Key.IsContainTag(FabricTag.Sale);
            }

            status = status && CheckInCategoryOrPrice(collectionTile.Key);

            collectionTile.Value.gameObject.SetActive(status);
        }
    }

    /// <summary>
    /// Sofa projects compare the slider range with the collection's categories, and other projects
    /// compare it with prices. With a range starting at or below 0, collections outside the project
    /// always pass. With a start above 0, only project collections can pass, and only if they
    /// match. For example, a start of 5 rejects any collection that is not project content.
    /// </summary>
    private bool CheckInCategoryOrPrice(CollectionEntry collection)
    {
        bool result = false;

        var currentProject = SessionInfo.CurrentProject;
        var inContentProduct = SessionInfo.CurrentProject.IsContentProduct(collection.productId);
        var sliderRange = SessionInfo.CurrentFabricFilter.sliderRange;
        
        if (currentProject.IsSofaProject())
        {
            if (sliderRange.x <= 0)
            {
                result = !inContentProduct || 
                         collection.IsContainCategory(sliderRange);
            }
            else if(inContentProduct)
            {
                result = collection.IsContainCategory(sliderRange);
            }
        }
        else
        {
            if (sliderRange.x <= 0)
            {
                result = !inContentProduct ||
                         collection.IsContainPrice(sliderRange);
            }
            else if(inContentProduct)
            {
                result = collection.IsContainPrice(sliderRange);
            }
        }

        return result;
    }

    #endregion
}
