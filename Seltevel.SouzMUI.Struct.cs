/*
 * UI data types: item marks that combine a fabric tag with text and colours, menu tabs, colour
 * names and image layout types. All are serializable, and the enums number their members from zero
 * in declaration order.
 */
using System;
using UnityEngine;

#region Item
[Serializable]
public struct ItemMarkStats
{
    public FabricTag   tag;
    public string      text;
    public Color       textColor;
    public Color       bgColor;
}
#endregion

#region MenuTabs
[Serializable]
public enum UIMenuTab
{
    Catalog,   
    Search,
    Cart,
    Favorite,
    Gallery,
    Projects,
    ModelsList,
    Contacts
}
#endregion


#region Colors
[Serializable]
public enum UIColors
{
    белый,
    черный,
    красный,
    синий,
    зеленый,
    бежевый,
    серый,
    коричневый,
    желтый,
    фиолетовый,
    оранжевый,
    розовый,
    серебряный,
    золотой
}
#endregion
#region Types
[Serializable]
public enum ImageUIType
{
    CatalogTile,
    CatalogLine,
    FullLine,
    DownPanel,
    Companion,
    CollectionTile,
    CollectionLine,
    Sofa
}
#endregion
