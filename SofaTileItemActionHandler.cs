/*
 * Bundles flags and caller-supplied callbacks that tiles for sofa entries use for their button,
 * delete and favorite actions.
 */
using System;
using PelraTro.SelteVelCore.Data.Entry;

public class SofaTileItemActionHandler
{

    public bool enableFavorite = false;

    public bool displayDeleteButton = false;
    
    public Action<UIItemTile> buttonAction;

    public Action<SofaEntry, bool> deleteAction;

    public Action<SofaEntry, bool> favoriteAction;

    public Func<SofaEntry, bool> onIsShowDeleteButton;

}
