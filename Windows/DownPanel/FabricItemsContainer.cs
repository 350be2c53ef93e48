/*
 * Shows fabric collections as pooled UIFabricCollectionTile instances. ShowItems groups the given
 * fabrics into collections and fills one tile per collection. FilterDoubles hides duplicate tiles
 * that share a collection name, and the clear-all button removes every shown collection from
 * favorites. Tile clicks are relayed through OnClickTile, and tiles are reused between calls,
 * created only when the pool is too short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using UnityEngine;
using FileExtension.sdk.Tools;

namespace Windows.DownPanel
{
    using UnityEngine.UI;

    public class FabricItemsContainer : DownPanelContainerBase
    {
        [SerializeField] protected UIFabricCollectionTile _catalogSample;

        protected List<UIFabricCollectionTile> _fabricItems = new List<UIFabricCollectionTile>();
        /// <summary>
        /// Invoked when any spawned tile is clicked. Tiles read this field at click time, so a
        /// handler assigned after spawning still receives clicks.
        /// </summary>
        public Action<UIFabricCollectionTile, UIItemDraggableTile> OnClickTile;

        /// <summary>
        /// Collections from the last spawn, in tile order: index i matches tile i.
        /// </summary>
        protected CollectionEntry[] _itemCollections;

        public void ShowItems(ICollection<FabricEntry> source, string textPlaceholder, bool onlyProject = true)
        {
            SpawnItemTiles(_catalogSample, _content, source, _fabricItems, _placeholder, textPlaceholder, onlyProject);
        }

        public void SetIsFavorites()
        {
            foreach (var tile in _fabricItems)
            {
                tile.ShowFavoriteButton();
            }
        }

        /// <summary>
        /// Groups tiles by collection name. In any group of two or more, the kept tile starts as
        /// the group's first one. It is replaced by each later active tile that holds a fabric
        /// whose productId is content of the current project, so the last such tile wins.
        /// </summary>
        public void FilterDoubles()
        {
            var dictCollections = new Dictionary<string, List<UIFabricCollectionTile>>();
            foreach (var tile in _fabricItems)
            {
                var collection = tile.GetCollection();
                var dictCollection = DictExtensions.GetValueOrDefault(dictCollections, collection.name);
                if (dictCollection == null)
                {
                    dictCollection = new List<UIFabricCollectionTile>();
                    dictCollections.Add(collection.name, dictCollection);
                }

                dictCollection.Add(tile);
            }

            foreach (var value in dictCollections.Values)
            {
                if (value.Count > 1)
                {
                    var tile = value.FirstOrDefault();
                    foreach (var uiFabricCollectionTile in value)
                    {
                        if (uiFabricCollectionTile.gameObject.activeSelf)
                        {
                            var fabrics = uiFabricCollectionTile.GetFabrics();
                            foreach (var fabricEntry in fabrics)
                            {
                                if (Session.SessionInfo.CurrentProject.IsContentProduct(fabricEntry.productId))
                                {
                                    tile = uiFabricCollectionTile;
                                }
                            }
                        }
                    }

                    // Only active tiles are touched, and all but the kept one are hidden. If the
                    // kept tile is the group's inactive first tile, no tile of that group stays
                    // visible.
                    foreach (var uiFabricCollectionTile in value)
                    {
                        if (uiFabricCollectionTile.gameObject.activeSelf)
                        {
                            uiFabricCollectionTile.gameObject.SetActive(uiFabricCollectionTile == tile);
                        }
                    }
                }
            }
        }

        #region NotBuiltIn

        /// <summary>
        /// Only updates the session favorites; the tiles shown are not rebuilt here.
        /// </summary>
        public override void OnPressButtonCleanAllFavorites()
        {
            if (_itemCollections != null)
            {
                foreach (var collectionEntry in _itemCollections)
                {
                    Session.SessionInfo.RemoveFavoriteCollection(collectionEntry);
                }
            }
        }

        protected virtual void SpawnItemTiles(UIFabricCollectionTile sample, RectTransform container,
            ICollection<FabricEntry> source, List<UIFabricCollectionTile> list, Text placeholder = null,
            string placeholderText
                = null, bool onlyProject = true)
        {
            HideButtonClearAllFavorites();
            sample.gameObject.SetActive(false);
            // The placeholder shows only for an empty source. Every pooled tile is hidden before
            // the new collections are laid out.
            placeholder?.gameObject.SetActive(source.Count == 0);
            if (placeholder != null)
            {
                placeholder.text = placeholderText;
            }
            var uiTileCollections = CollectionsUtils.GetCollectionsByFabricsBySaved(source, onlyProject);
            foreach (var uiTile in list)
            {
                uiTile.gameObject.SetActive(false);
            }

            _itemCollections = uiTileCollections.ToArray();
            for (var i = 0; i < _itemCollections.Length; ++i)
            {
                // Grows the pool one tile at a time: for three collections and two pooled tiles,
                // only index 2 creates a new instance.
                if (list.Count <= i)
                {
                    var tileInit = Instantiate(sample, container);
                    tileInit.transform.localScale = Vector3.one;
                    tileInit.OnClickTile = (tile, draggableTile) => { OnClickTile?.Invoke(tile, draggableTile); };
                    list.Add(tileInit);
                }

                // A null collection entry leaves its tile hidden.
                if (_itemCollections[i] != null)
                {
                    // ToArray runs the query immediately, while i still holds this iteration's
                    // index. It keeps the source fabrics whose DataContainer entry belongs to the
                    // collection.
                    var fabrics = source
                        .Where(x => _itemCollections[i].Fabrics.Contains(DataContainer.Fabrics[x.id]))
                        .ToArray();
                    list[i].gameObject.SetActive(true);
                    list[i].Init(new FabricCollectionTileInit
                    {
                        downPanel = _downPanelWindow,
                        collection = _itemCollections[i],
                        cellNumber = i,
                        fabrics = fabrics
                    });
                }
            }
        }

        #endregion
    }
}
