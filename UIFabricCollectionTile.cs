/*
 * Shows one fabric collection as a header button with a title, type label and icon, plus an
 * expandable container of draggable fabric tiles. The data-driven Init stores the collection,
 * fabric list and down panel, then RefreshUI either fills the container or, when collapsed,
 * unloads textures and resizes the panel. Filling reuses or clones tiles from a hidden sample in
 * SpawnFabricTiles, marks applied fabrics, then runs InitFabricTiles as a coroutine that
 * initialises tabs and loads images. The down panel tracks one selected tile, and clicking a
 * header collapses the previously selected tile under the same parent. Tile clicks go to
 * OnClickTile and can spawn companion fabrics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using Crosstales.FB;
using DG.Tweening;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.sdk.Tools;
using JetBrains.Annotations;
using Session;
using UnityEngine;
using UnityEngine.UI;
using UiExtensions = PelraTro.SelteVelCore.Common.Lib.Extensions.Extensions;
using PelraTro.SelteVelCore;
using Api_v2 = FileExtension.SelteVelCore.ApiNew.Api_v2;

public partial class UIFabricCollectionTile : MonoBehaviour
{
     [SerializeField] private Button             _imageCollection;
    [SerializeField] private Text               _textTitle;
    [SerializeField] private Text               _textType;
    [SerializeField] private Image              _collectionIcon;
    [SerializeField] private RectTransform      _fabricContainer;
    [SerializeField] private UIItemDraggableTile          _fabricSample;
    [SerializeField] private UITabSelector      _fabricSelector;
    [SerializeField] private Button             _favoriteButton;
    [SerializeField] private Sprite             _defaultImageCollection;
    [SerializeField] private Color              _colorSelectTile;
    [SerializeField] private Color              _colorAppendTile;
    
    /// <summary>
    /// Maps each spawned tile to the fabric it currently shows; filled only by SpawnFabricTiles and
    /// searched by value in SetTilesAsApplied.
    /// </summary>
    private Dictionary<UIItemDraggableTile, FabricEntry> _fabricDict = new Dictionary<UIItemDraggableTile, FabricEntry>();
    private CollectionEntry              _collection;
    private UIDownPanelWindow            _downPanel;
    private bool                         _isShowCompanions;
    /// <summary>
    /// Pool of cloned tiles, index-aligned with the fabric array; surplus tiles are deactivated
    /// rather than destroyed, so the list only grows.
    /// </summary>
    private List<UIItemDraggableTile>              _fabricTiles = new List<UIItemDraggableTile>();
    private FabricEntry[]                _fabrics;
    /// <summary>
    /// Fabrics already applied; while null, SetTilesAsApplied changes no tile.
    /// </summary>
    private FabricEntry[]                _appliedFabrics;
    /// <summary>
    /// Coroutine passed to the second Init, used to resize the container when there is no down
    /// panel.
    /// </summary>
    private IEnumerator                  _updateSizeAction;
    private bool                         isShowItems = false;

    public Action<UIFabricCollectionTile, UIItemDraggableTile> OnClickTile;

    public List<UIItemDraggableTile> GetTiles()
    {
        return _fabricTiles;
    }

    /// <summary>
    /// Loads the LQ collection image asynchronously and swaps it in only when it is wider than 8
    /// pixels, otherwise the current icon stays.
    /// </summary>
    private async Task LoadSprite(CollectionEntry collectionEntry)
    {
        await collectionEntry.Load(sprite =>
        {
            if (sprite != null)
            {
                if (sprite.rect.width > 8)
                {
                    _collectionIcon.sprite = sprite;
                }
            }
        }, ImageQuality.LQ);
    }
    
    /// <summary>
    /// With a down panel the fabric container starts collapsed and the header button toggles it;
    /// without one, RefreshUI runs at once.
    /// </summary>
    public void Init(FabricCollectionTileInit initData)
    {
        UiExtensions.Show(_imageCollection);
        _collection = initData.collection;
        _downPanel = initData.downPanel;
        _isShowCompanions = initData.IsShowCompanions;
        _fabricSample.gameObject.SetActive(false);
        
        if (_downPanel != null)
        {
            _fabricContainer.gameObject.SetActive(false);
        }

        try
        {
            if (_collection != null)
            {
                _textTitle.text = _collection?.name?.ToUpper();

                if (_textType != null)
                {
                    // Uses the first fabric's type with underscores turned into spaces, e.g. A_B
                    // shows as "A B"; an empty fabric list throws here and the catch below logs
                    // it.
                    _textType.text = _collection.Fabrics[0].type.ToString().Replace('_', ' ');
                }
                    
                _collectionIcon.sprite = _defaultImageCollection;
                // Starts from the default icon, then takes a cached LQ sprite if one exists and is
                // wider than 8 pixels.
                var textrureStorage = DictExtensions.GetValueOrDefault(_collection.texturesStorage, ImageQuality.LQ);

                if (textrureStorage != null && textrureStorage.Sprite != null)
                {
                    if (textrureStorage.Sprite.rect.width > 8)
                    {
                        _collectionIcon.sprite = textrureStorage.Sprite;
                    }
                }

                if (isActiveAndEnabled)
                {
                    LoadSprite(_collection);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Passed fabrics are shown only when IsShowAllFabrics is false; otherwise the whole
        // collection is shown and the passed fabrics become the applied set below.
        if (initData.fabrics != null && !initData.IsShowAllFabrics)
        {
            _fabrics = initData.fabrics;
        }
        else
        {
            _fabrics = _collection.Fabrics.ToArray();
        }

        // Array.Sort works in place, so an array taken from initData is reordered for the caller
        // as well.
        Array.Sort(_fabrics, (x, y) =>
        {
            return x.name.CompareTo(y.name);
        });

        if (initData.fabrics != null && initData.IsShowAllFabrics)
        {
            _appliedFabrics = initData.fabrics;
        }
        else
        {
            _appliedFabrics = null;
        }

        if (_imageCollection != null && _downPanel != null)
        {
            // Clearing listeners first keeps repeated Init calls from stacking click handlers.
            _imageCollection.onClick.RemoveAllListeners();
            _imageCollection.onClick.AddListener(() =>
            {
                // Order matters: the container is toggled first so RefreshUI below sees the new
                // state, and this tile is marked selected only after the previous one was
                // collapsed.
                _fabricContainer.gameObject.SetActive(!_fabricContainer.gameObject.activeSelf);
                
                if (initData.IsShowCompanions)
                {
                    _fabricSelector?.UnselectAllTabs();
                }
                
                // CollapseTile acts only when the previous tile shares this tile's parent.
                if (_downPanel.SelectedCollectionTile != null && _downPanel.SelectedCollectionTile != this)
                {
                    _downPanel.SelectedCollectionTile?.CollapseTile(transform.parent);
                }
                
                RefreshUI();
                _downPanel.SelectedCollectionTile = this;
                initData?.buttonAction?.Invoke();
            });

            // StartCoroutine needs an active object, so the resize is skipped while hidden.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(_downPanel.UpdatePanelSizes(null));
            }
        }
        else
        {
            RefreshUI();
        }

        if (_favoriteButton != null)
        {
            _favoriteButton.onClick.RemoveAllListeners();
            _favoriteButton.onClick.AddListener(OnClickFavoriteButton);
            // The favorite button is wired here but stays hidden until ShowFavoriteButton is
            // called.
            UiExtensions.Hide(_favoriteButton);
        }
    }

    /// <summary>
    /// Needs a down panel, since it marks this tile as the selected one.
    /// </summary>
    public void ShowOnlyFabricTile()
    {
        UiExtensions.Hide(_imageCollection);
        UiExtensions.Show(_fabricContainer);
        RefreshUI();
        _downPanel.SelectedCollectionTile = this;
    }

    public void ShowFavoriteButton()
    {
        UiExtensions.Show(_favoriteButton);
    }

    private void OnClickFavoriteButton()
    {
        SessionInfo.RemoveFavoriteCollection(_collection);
    }

    /// <summary>
    /// Returns early for the same collection with an equal-length list whose first ids match, e.g.
    /// the same 5 fabrics passed again rebuild nothing.
    /// </summary>
    public void Init(CollectionEntry collection, IEnumerator actionUpdateContainerSize, FabricEntry[] fabrics)
    {
        if (collection == _collection && fabrics.GetLength(0) == _fabrics.GetLength(0) &&
            fabrics[0].id == _fabrics[0].id)
        {
            return;
        }

        _collection = collection;
        _updateSizeAction = actionUpdateContainerSize;
        _fabrics = fabrics;
        _fabricSample.gameObject.SetActive(false);

        _textTitle.text = collection.name.ToUpper();

        if (_textType != null)
        {
            _textType.text = collection.Fabrics[0].type.ToString().Replace('_', ' ');
        }

        // All pooled tiles are hidden first; the loop then reactivates or clones one tile per
        // fabric.
        foreach (UIItemDraggableTile tile in _fabricTiles)
        {
            tile.gameObject.SetActive(false);
        }

        for (int i = 0; i < fabrics.GetLength(0); i++)
        {
            // Copying the index gives each callback its own value instead of the loop variable.
            int localIndex = i;

            if (_fabricTiles.Count <= i)
            {
                UIItemDraggableTile newTile = Instantiate(_fabricSample, _fabricContainer);
                newTile.OnClick = (tile) =>
                {
                    OnClickTile?.Invoke(this, tile);
                    // This click callback reads the _fabrics field when clicked, whereas the
                    // select and delete callbacks use the fabrics argument captured here.
                    ShowCompanionsIfNeed(_fabrics[localIndex]);
                };
                newTile.transform.localScale = Vector3.one;
                _fabricTiles.Add(newTile);
            }
            else
            {
                _fabricTiles[i].gameObject.SetActive(true);
            }

            _fabricTiles[i].Init(fabrics[localIndex].name, "", null, (a) =>
            {
                _fabricSelector?.SelectTab(_fabricTiles[localIndex].Tab);
                SetTabColorSelect(_fabricTiles[localIndex]);
                SessionInfo.SelectFabric(fabrics[localIndex]);
            }, null, false, ((arg0) =>
            {
                Debug.Log("Try to delete fabric: " + localIndex);
                // The local entry is removed from DataContainer only after the server reports no
                // error.
                DeleteFabrics(fabrics[localIndex].id, () =>
                {
                    DataContainer.Fabrics.Remove(fabrics[localIndex].id);
                    Debug.Log("Deleted fabric:" + fabrics[localIndex].id);
                });
            }));
            _fabricTiles[i].fabricProductId = fabrics[localIndex].productId;
        }

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(_updateSizeAction);
        }
    }

    /// <summary>
    /// Sends a delete request for the id and invokes OnOkDelete only when the result has no error;
    /// on error nothing further happens.
    /// </summary>
    private async Task DeleteFabrics(string deleteId, Action OnOkDelete)
    {
        var result = await NetworkSenderV1.SendAsync(ClientApi.Delete.fabric,
            new Api_v2.IdUrlParamV1(deleteId));

        if (result.HasError == false)
        {
            OnOkDelete?.Invoke();
        }
    }

    /// <summary>
    /// Collapses only when this tile sits under the given parent, so tiles in other containers stay
    /// as they are.
    /// </summary>
    public void CollapseTile(Transform parent)
    {
        if (transform.parent != parent)
        {
            return;
        }

        _fabricContainer.gameObject.SetActive(false);
        RefreshUI();
    }

    /// <summary>
    /// Does nothing while inactive; the filtered array replaces _fabrics, so later refreshes start
    /// from the filtered list.
    /// </summary>
    private void RefreshUI()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (_fabricContainer.gameObject.activeSelf)
        {
            isShowItems = true;
            _fabrics = SessionInfo.FilteringItems(_fabrics);
            SpawnFabricTiles(_fabrics);
            StartCoroutine(InitFabricTiles(_fabrics));
        }
        else
        {
            isShowItems = false;
            UnloadFabricsTextures();
            StartCoroutine(_downPanel.UpdatePanelSizes(null));
        }
    }

    /// <summary>
    /// First pass only sets names, product ids and the select colour; full Init and images follow
    /// in InitFabricTiles.
    /// </summary>
    private void SpawnFabricTiles(FabricEntry[] fabrics)
    {
        foreach (UIItemDraggableTile tile in _fabricTiles)
        {
            tile.gameObject.SetActive(false);
        }

        for (int i = 0; i < fabrics.GetLength(0); i++)
        {
            if (_fabricTiles.Count <= i)
            {
                UIItemDraggableTile newTile = Instantiate(_fabricSample, _fabricContainer);
                int localIndex = i;
                newTile.OnClick = (tile) =>
                {
                    OnClickTile?.Invoke(this, tile);
                    ShowCompanionsIfNeed(_fabrics[localIndex]);
                };
                newTile.transform.localScale = Vector3.one;
                _fabricTiles.Add(newTile);
                // New tiles are added to the map and reused ones have their entry overwritten, so
                // each active tile maps to the fabric at its index.
                _fabricDict.Add(newTile, fabrics[i]);
            }
            else
            {
                _fabricDict[_fabricTiles[i]] = fabrics[i];
            }
                
            _fabricTiles[i].gameObject.SetActive(true);
            _fabricTiles[i].PreInit(fabrics[i].name);
            _fabricTiles[i].fabricProductId = fabrics[i].productId;
            _fabricTiles[i].Tab.tabButton.interactable = true;
            SetTabColorSelect(_fabricTiles[i]);
        }
            
        SetTilesAsApplied();
    }

    public CollectionEntry GetCollection()
    {
        return _collection;
    }
    
    /// <summary>
    /// Gives every matched tile the append colour and disables the tab button of tiles whose fabric
    /// is in the applied set; a passed array replaces that set first.
    /// </summary>
    public void SetTilesAsApplied(FabricEntry[] fabrics = null)
    {
        if (fabrics != null)
        {
            _appliedFabrics = fabrics;
        }
            
        for (int index = 0; index < _fabrics.GetLength(0); index++)
        {
            if (_appliedFabrics != null && _fabricDict != null)
            {
                UIItemDraggableTile currentTile = null;
                
                // Linear search comparing with ==; if several entries match, the last one found
                // wins.
                foreach (var fabricValue in _fabricDict)
                {
                    if (fabricValue.Value == _fabrics[index])
                    {
                        currentTile = fabricValue.Key;
                    }
                }
            
                // Stops at the first fabric with no tile, leaving the remaining tiles unchanged.
                if (currentTile == null)
                {
                    return;
                }
                
                currentTile.Tab.tabButton.interactable = true;
                SetTabColorAppend(currentTile);
                
                // E.g. with A, B and C shown and only B applied, B's tab becomes non-interactable
                // while A and C stay clickable.
                if (_appliedFabrics.Contains(_fabrics[index]))
                {
                    currentTile.Tab.tabButton.interactable = false;
                }
            }
        }
    }
    
    private void SetTabColorAppend(UIItemTile tile)
    {
        tile.Tab.SetColor(_colorAppendTile, _colorAppendTile);
    }
    
    private void SetTabColorSelect(UIItemTile tile)
    {
        tile.Tab.SetColor(_colorSelectTile, _colorSelectTile);
    }
    
    /// <summary>
    /// Fully initialises and registers each tile's tab, waits for the resize, loads MQ images one
    /// fabric at a time, then enables the selector tabs.
    /// </summary>
    private IEnumerator InitFabricTiles(FabricEntry[] fabrics)
    {
        for (int i = 0; i < fabrics.GetLength(0); i++)
        {
            _fabricTiles[i].gameObject.SetActive(true);
            int localIndex = i;
                
            if (gameObject.activeInHierarchy)
            {
                _fabricTiles[localIndex].fabricProductId = fabrics[localIndex].productId;
                _fabricTiles[localIndex].Init(fabrics[localIndex].name, "", null, (a) =>
                {
                    // Tab selection and colour change only when companions are shown; the session
                    // selection always happens.
                    if (_isShowCompanions)
                    {
                        _fabricSelector?.SelectTab(_fabricTiles[localIndex].Tab);
                        SetTabColorSelect(_fabricTiles[localIndex]);
                    }
                    SessionInfo.SelectFabric(fabrics[localIndex]);
                }, null, false, ((arg0) =>
                {
                    Debug.Log("Try to delete fabric: " + localIndex);
                    DeleteFabrics(fabrics[localIndex].id, () =>
                    {
                        DataContainer.Fabrics.Remove(fabrics[localIndex].id);
                    });
                }));
                _fabricTiles[localIndex].gameObject.SetActive(true);
                _fabricSelector?.AddTab(_fabricTiles[localIndex].Tab);
            }
        }
        
        // Waits for the panel to resize around this tile, or for the supplied resize coroutine
        // when there is no panel.
        if (_downPanel != null)
        {
            yield return _downPanel.UpdatePanelSizes(GetComponent<RectTransform>());
        }
        else
        {
            yield return _updateSizeAction;
        }

        // Keyed by product id; ToDictionary throws if two fabrics share one.
        Dictionary<int, FabricEntry> fabricEntries = fabrics.ToDictionary(x => x.productId, val => val);

        foreach (var fabricTile in _fabricTiles)
        {
            // Every pooled tile is checked, hidden ones included; a tile whose product id matches
            // no fabric gets no image.
            FabricEntry fabric = DictExtensions.GetValueOrDefault(fabricEntries, fabricTile.fabricProductId);

            if (fabric != null)
            {
                // Each load finishes before its sprite is read, so images appear one after
                // another.
                yield return fabric.Load(() => { }, ImageQuality.MQ);
                fabricTile.SetSmallImage(fabric.GetSprite(ImageQuality.MQ));
            }
        }

        _fabricSelector?.EnableTabs();
    }

    /// <summary>
    /// Starts companion spawning on the down panel with the fabric's name and companion ids, only
    /// when companions are enabled.
    /// </summary>
    private void ShowCompanionsIfNeed(FabricEntry fabric)
    {
        if (_isShowCompanions)
        {
            StartCoroutine(_downPanel.SpawnCompanions(fabric.name, fabric.companionFabricIds.ToArray()));
        }
    }

    public FabricEntry[] GetFabrics()
    {
        return _fabrics;
    }
}
