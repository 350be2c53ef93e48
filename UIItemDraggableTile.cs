/*
 * A fabric tile that shows its description when the icon is hovered and, while sofa painting is
 * active, passes press, drag and drag-end events to the painting singleton with its product id,
 * title and icon. Tiles whose title matches a sofa name never pass these on. Clicks are relayed
 * through OnClick.
 */
using System;
using System.Linq;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PelraTro.SelteVelCore;

public class UIItemDraggableTile : UIItemTile, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
                                   IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    public bool                      IsEnableHovering = true;

    private bool                     _isSofa;
    /// <summary>
    /// Product id handed to the painting drag; set by the collection tile.
    /// </summary>
    public int          fabricProductId;

    public Action<UIItemDraggableTile> OnClick;
    
    public override void Init(string                titleText, string descriptionText, Sprite smallImage,
                              Action<UIItemTile>    buttonAction,
                              UnityEngine.Events.UnityAction<bool> favoriteAction = null, bool enableFavorite = false, 
                              UnityEngine.Events.UnityAction<bool> deleteAction = null, bool displayDeleteButton = false)
    {
        base.Init(titleText, descriptionText, smallImage, buttonAction, favoriteAction, enableFavorite, deleteAction, displayDeleteButton);

        // Marks the tile as a sofa when any sofa in DataContainer has the same name as the title;
        // such tiles never start painting drags.
        _isSofa = DataContainer.Sofas.Values.ToList().Find(x => x.name == titleText) != null;
    }

    // Hovering
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!IsEnableHovering)
            return;
        
        // Only hovering the icon object itself toggles the description, not other children.
        if (eventData.pointerEnter == _itemIcon.gameObject)
        {
            _descText?.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!IsEnableHovering)
            return;
        
        if (eventData.pointerEnter == _itemIcon.gameObject)
        {
            _descText?.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Drag and drop area to sofa fabric reskins
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Pressing already starts the drag with id, title and icon, so the painting view has this
        // data before OnBeginDrag arrives.
        if(UISofaPainting.IsActive && !_isSofa)
            UISofaPainting.Instance.StartDragFabric(fabricProductId, _titleText.text, _itemIcon.sprite);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if(UISofaPainting.IsActive && !_isSofa)
            UISofaPainting.Instance.DraggableBeginDrag();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if(UISofaPainting.IsActive && !_isSofa)
            UISofaPainting.Instance.DraggableDrag(eventData.position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if(UISofaPainting.IsActive && !_isSofa)
            UISofaPainting.Instance.DraggableEndDrag();
    }

    private void OnDisable()
    {
        // Also ends the drag whenever the tile is disabled during painting, so hiding tiles, e.g.
        // by collapsing their container, ends a drag in progress.
        if(UISofaPainting.IsActive && !_isSofa)
            UISofaPainting.Instance.DraggableEndDrag();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("Click");
        OnClick?.Invoke(this);
    }
}
