/*
 * Spreads fabric tiles across pages of pageCapacity tiles, with one marker tab per page, plus
 * arrow buttons and horizontal mouse swipes for paging. SetTiles is a coroutine that reuses or
 * instantiates pages, markers and tiles, shows titles with a placeholder icon and selects the
 * first fabric. It then loads each fabric's sprite and initializes that tile with a click handler.
 * _page is the current page shared by the arrows, the markers and Swipe, and SetPage shows that
 * page, selects its marker and refreshes the arrows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class UIPageView : MonoBehaviour
{
    [SerializeField] private UIItemTile          _itemSample;
    [SerializeField] private RectTransform       _pageSample;        // page sample
    [SerializeField] private UITab               _markerSample; // square beetween arrows, pointer to swiping pages 
    [SerializeField] private RectTransform       _collectionContainer;
    [SerializeField] private RectTransform       _markersContainer;
    [SerializeField] private UITabSelector       _itemSelector;
    [SerializeField] private UITabSelector       _markerSelector;
    [SerializeField] private Button              _scrollLeftButton;
    [SerializeField] private Button              _scrollRightButton;

    /// <summary>
    /// Max count of children ui items in each page.
    /// </summary>
    /// <remarks>
    /// Min value = 2
    /// </remarks>
    public int pageCapacity = 12;
    /// <summary>
    /// Horizontal drag in screen pixels that a swipe must exceed to change page; with the default
    /// 40, a 30-pixel drag does nothing.
    /// </summary>
    public float swipeDeadZone = 40f;
    private List<UIItemTile> _itemTiles = new List<UIItemTile>();
    /// <summary>
    /// Maps each shown fabric to its tile so SelectTile can find the tab for a given fabric; it is
    /// cleared on each SetTiles.
    /// </summary>
    private Dictionary<FabricEntry, UIItemTile> _itemDict = new Dictionary<FabricEntry, UIItemTile>();

    private int                      _page;       // current page
    private int                      _totalPages; // amount of pages
    private Vector2 _firstPressPos;
    private Vector2 _currentSwipe;
    private Rect _swipeBorders;
    private List<RectTransform> _pages = new List<RectTransform>();
    private List<UITab>        _markers = new List<UITab>();
    private FabricEntry[] _items;
    private MenuManager _manager;

    private void Start()
    {
        _pageSample.gameObject.SetActive(false);
        _markerSample.gameObject.SetActive(false);
        _itemSample?.gameObject.SetActive(false);

        // Each arrow checks the range before stepping, so _page stays between 0 and _totalPages -
        // 1.
        _scrollLeftButton.onClick.AddListener(
            () =>
            {
                if (_page > 0)
                    SetPage(--_page);
            });
        
        _scrollRightButton.onClick.AddListener(
            () =>
            {
                if (_page < _totalPages - 1)
                    SetPage(++_page);
            });
        
        // Computed once, from the container's world position and sizeDelta: x and y hold its left
        // and bottom, while width and height hold its right and top edges, which Swipe uses as
        // bounds.
        _swipeBorders = new Rect(_collectionContainer.transform.position.x,
            _collectionContainer.transform.position.y - _collectionContainer.sizeDelta.y,
            _collectionContainer.transform.position.x + _collectionContainer.sizeDelta.x,
            _collectionContainer.transform.position.y);
    }

    private void Update()
    {
        Swipe();
    }
    
    /// <summary>
    /// Paginate elements in pages.
    /// </summary>
    public IEnumerator SetTiles(FabricEntry[] items, MenuManager manager, FabricEntry selectedFabric)
    {
        _manager = manager;
        
        //  filtering item by name to only one item in list
        _items = Session.SessionInfo.FilteringItems(items);
        // Rounds up, so 25 items with a capacity of 12 give 3 pages and 0 items give 0 pages.
        _totalPages = Mathf.CeilToInt((float) (_items.GetLength(0)) / pageCapacity);
        
        //  create pages
        for (int i = 0; i < _pages.Count; i++)
        {
            // Pages and markers are only grown together below, so index i exists in both lists.
            _pages[i].gameObject.SetActive(false);
            _markers[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < _totalPages; i++)
        {
            //  create pages
            if (_pages.Count <= i)
            {
                // New pages and markers are only created past the existing counts, so earlier ones
                // are reused.
                RectTransform page = Instantiate(_pageSample, _collectionContainer);
                page.transform.localScale = Vector3.one;
                _pages.Add(page);

                UITab marker = Instantiate(_markerSample, _markersContainer);
                marker.transform.localScale = Vector3.one;
                _markers.Add(marker);
                _markerSelector.AddTab(marker);
            }

            _markers[i].gameObject.SetActive(true);
            // A fresh copy for each iteration, because a lambda that captured i would see its
            // final value.
            int localIndex = i;
            _markers[localIndex].tabButton.onClick.RemoveAllListeners();
            _markers[localIndex].tabButton.onClick.AddListener(() =>
            {
                _page = localIndex;
                SetPage(localIndex);
            });
        }
        
        foreach(UIItemTile tile in _itemTiles)
        {
            tile.gameObject.SetActive(false);
        }
        // Add throws if a FabricEntry appears twice, so the filtered array must hold distinct
        // entries.
        _itemDict.Clear();
        for (int i = 0; i < _items.GetLength(0); i++)
        {
            // Tiles are reused by index and keep the page they were created under, which is i /
            // pageCapacity; with a capacity of 12, index 13 goes to page 1. This holds while
            // pageCapacity is unchanged.
            if (_itemTiles.Count <= i)
            {
                UIItemTile tile = Instantiate(_itemSample,       // it generates element of pages
                    _pages[Mathf.FloorToInt(i / pageCapacity)]); // makes beautiful structure of pages using Mathf.FloorToInt()
                tile.transform.localScale = Vector3.one;
                _itemTiles.Add(tile);
            }
            _itemDict.Add(_items[i], _itemTiles[i]);
            _itemTiles[i].PreInit(_items[i].name);
            _itemTiles[i].gameObject.SetActive(true);
        }

        // The first selection runs before any image loads, so the manager gets the fabric at once;
        // it runs again at the end, after the tiles are initialized and added to the item
        // selector.
        SelectTile(manager, selectedFabric);

        //  fill tile controllers
        for (int i = 0; i < _items.GetLength(0); i++)
        {
            int localIndex = i; //  due to scope issues
            Sprite spriteFabric = null;

            // Each load is awaited in turn. If the default quality gives no sprite,
            // ImageQuality.LQ is tried, and if that also fails, Init keeps the placeholder.
            yield return _items[localIndex].Load(
                sprite => { spriteFabric = sprite; });

            if (spriteFabric == null)
            {
                yield return _items[localIndex].Load(
                    sprite => { spriteFabric = sprite; },
                    ImageQuality.LQ);
            }
                
            // A click selects the fabric in the session, passes it to the manager and highlights
            // the tile's tab.
            _itemTiles[localIndex].Init(
                _items[localIndex].name,
                "",
                spriteFabric,
                a =>
                {
                    Session.SessionInfo.SelectFabric(_items[localIndex]);
                    manager.ActionSetFabricValue(_items[localIndex]);
                    _itemSelector.SelectTab(_itemTiles[localIndex].Tab);
                });

            _itemSelector.AddTab(_itemTiles[localIndex].Tab);
        }
        
        SelectTile(manager, selectedFabric);
        
        yield return null;
    }

    private void SelectTile(MenuManager manager, FabricEntry selectedFabric)
    {
        // Without a selection the first item is used; an empty item array returns without changing
        // the page.
        if (selectedFabric == null)
        {
            if (_items.Empty())
                return;
            
            selectedFabric = _items[0];
        }

        if (_itemDict.ContainsKey(selectedFabric))
        {
            _itemSelector.SelectTab(_itemDict[selectedFabric].Tab);
            manager.ActionSetFabricValue(selectedFabric);
            // A successful selection shows page 0, even when the selected tile is on a later page.
            SetPage(0);
        }
    }
    /// <summary>
    /// Takes pages built elsewhere and creates one new marker per page, appending to _markers and
    /// adding each marker to the marker selector; a null list leaves everything unchanged.
    /// </summary>
    public void SetAllPages(List<RectTransform> pagesList)
    {
        if(pagesList == null)
        {
            return;
        }

        _totalPages = pagesList.Count;
        
        for (int i = 0; i < pagesList.Count; i++)
        {
            UITab marker = Instantiate(_markerSample, _markersContainer);
            marker.transform.localScale = Vector3.one;
            marker.gameObject.SetActive(true);
            int localIndex = i;
            _markers.Add(marker);
            _markers[i].tabButton.onClick.AddListener(() => 
            {
                _page = localIndex;
                SetPage(localIndex);
            });
            _markerSelector.AddTab(marker);
        }
        _pages = pagesList;
    }

    public void ScrollArrowsShowing(int collectionFabrics)
    {
        // The arrows appear only when the count exceeds one page: 12 fabrics with a capacity of 12
        // hide them, and 13 show them.
        _scrollLeftButton.gameObject.SetActive(collectionFabrics > pageCapacity);
        _scrollRightButton.gameObject.SetActive(collectionFabrics > pageCapacity);

        ScrollArrowsInteract();
    }

    private void ScrollArrowsInteract()
    {
        _scrollLeftButton.interactable = _page != 0;
        // The last page is judged by the marker count; the left arrow is disabled on page 0.
        _scrollRightButton.interactable = _page != _markers.Count - 1;
    }

    /// <summary>
    /// value must be a valid index into both _pages and _markers, since it is not range-checked.
    /// </summary>
    public void SetPage(int value)
    {
        for (int i = 0; i < _pages.Count; i++)
        {
            _pages[i].gameObject.SetActive(false);
        }

        _page = value;

        _pages[value].gameObject.SetActive(true);
        _markerSelector.SelectTab(_markers[value]);

        ScrollArrowsInteract();
    }
    public void Swipe()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }

        // On release only horizontal movement counts, and only when the press began inside
        // _swipeBorders.
        if (Input.GetMouseButtonUp(0))
        {
            Vector2 secondPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            _currentSwipe = new Vector2(secondPressPos.x - _firstPressPos.x, 0);

            if (_firstPressPos.x < _swipeBorders.x
                || _firstPressPos.x > _swipeBorders.width)
                return;

            if (_firstPressPos.y < _swipeBorders.y
                || _firstPressPos.y > _swipeBorders.height)
                return;

            // To the right
            if (_currentSwipe.x < -swipeDeadZone && _page < _totalPages - 1)
            {
                SetPage(++_page);
            }

            // To the left
            if (_currentSwipe.x > swipeDeadZone && _page > 0)
            {
                SetPage(--_page);
            }

        }
    }
}
