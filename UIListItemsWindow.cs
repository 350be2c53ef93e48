/*
 * Base window for a scrolling list of item tiles. Init names the sample tile, hides the not-found
 * panel and calls SpawnItemTiles. RefreshTiles deletes the tiles, switches the GameObject off and
 * on, and spawns them again. Subclasses fill in DeleteItemTiles, SpawnItemTiles and FilterItems,
 * which are empty here. ExpandContainer tweens the bottom offset of the scroll view and its
 * scrollbar between the two stored heights, and SortingTilesForBetterVisuals orders
 * itemTilesForLoading by distance from the screen centre.
 */
using PelraTro.SelteVelCore.Data.Entry;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIListItemsWindow : UIAbstractWindow
{
    [SerializeField]
    protected Vector2 _containerSizes;
    [SerializeField]
    protected GameObject _notFoundContainer;
    [SerializeField]
    protected RectTransform _scrollView;
    [SerializeField]
    protected Text _textTitle;
    [SerializeField]
    protected UIItemTile _tileSample;
    [SerializeField]
    protected RectTransform _tilesContainer;

    /// <summary>
    /// Set by OnDisable, so every RefreshTiles call also sets it.
    /// </summary>
    protected bool disabledOnce = false;
    protected Tweener expandVirtualTweener;
    protected List<UIItemTile> itemTilesForLoading;

    public override void Init(MenuManager manager)
    {
        base.Init(manager);
        _tileSample.gameObject.name = "UIItemTileSampleSofa";
        _notFoundContainer.SetActive(false);
        SpawnItemTiles();
    }

    protected void OnDisable()
    {
        disabledOnce = true;
    }

    protected void RefreshTiles()
    {
        DeleteItemTiles();

        // Switching off and on runs the components' OnDisable and OnEnable between the delete and
        // the respawn.
        gameObject.SetActive(false);
        gameObject.SetActive(true);

        SpawnItemTiles();

        UIExportWindow.IsNeedsToUpdateSofas = false;
    }

    public void ExpandContainer(bool expansion)
    {
        // Expanding tweens offsetMin.y from x to y, and collapsing tweens it from y to x. For
        // example, with (100, 300) expanding goes from 100 to 300.
        var height = expansion ? _containerSizes.y : _containerSizes.x;
        var startPosition = expansion ? _containerSizes.x : _containerSizes.y;
        var scrollRect = _scrollView.GetComponent<ScrollRect>()?.verticalScrollbar?.GetComponent<RectTransform>();

        // Killing the running tween stops two animations from writing offsetMin at once.
        expandVirtualTweener?.Kill();

        // The scroll view offset is truncated to int, so 299.7 counts as 299 and still animates
        // toward 300.
        if ((int)_scrollView.offsetMin.y == (int)height && (scrollRect == null || (int)scrollRect.offsetMin.y == height))
        {
            return;
        }

        // The tween always starts from startPosition, not from the current offset. It runs
        // linearly over 0.2 s after a 0.1 s delay.
        expandVirtualTweener = DOVirtual.Float(0, 1, 0.2f, progress =>
        {
            _scrollView.offsetMin = new Vector2(_scrollView.offsetMin.x, startPosition * (1 - progress) + height * progress);
            if (scrollRect != null)
            {
                scrollRect.offsetMin = new Vector2(scrollRect.offsetMin.x, startPosition * (1 - progress) + height * progress);
            }
        }).SetDelay(0.1f).SetEase(Ease.Linear);
    }

    protected void SortingTilesForBetterVisuals()
    {
        // The x axis is scaled by height/width. On a 1920x1080 screen, a tile 960 px right of
        // centre counts as 540 away, the same as one 540 px above.
        var screenCenter = new Vector2(0.5f * Screen.width, 0.5f * Screen.height);
        var screenAspect = new Vector2((float)Screen.height / Screen.width, 1f);

        itemTilesForLoading.Sort((a, b) =>
        {
            var posA = RectTransformUtility.WorldToScreenPoint(null, a.transform.position) - screenCenter;
            var posB = RectTransformUtility.WorldToScreenPoint(null, b.transform.position) - screenCenter;
            posA.Scale(screenAspect);
            posB.Scale(screenAspect);

            var distanceA = Vector2.Distance(posA, Vector2.zero);
            var distanceB = Vector2.Distance(posB, Vector2.zero);

            return distanceA.CompareTo(distanceB);
        });
    }

    protected virtual void DeleteItemTiles()
    {
    }

    protected virtual async void SpawnItemTiles()
    {
    }

    public virtual void FilterItems(string searchTitle, FilterSofaStats filter)
    {
    }
}
