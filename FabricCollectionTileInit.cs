/*
 * Settings for one collection tile: its collection, fabrics, display switches, button action and
 * cell number.
 */
using System;

public class FabricCollectionTileInit
{
    public CollectionEntry collection;
    public UIDownPanelWindow downPanel;
    public bool IsShowCompanions;
    public bool IsShowAllFabrics;
    public FabricEntry[] fabrics;
    public Action buttonAction;
    public int cellNumber;
}
