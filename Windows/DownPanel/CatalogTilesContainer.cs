/*
 * Builds the catalog's collection tiles in the down panel, either one tile per collection or a
 * single tile listing fabrics alone. ShowItems stops any running build. It then either builds the
 * fabrics-only tile at once, or starts a coroutine that spreads the build over frames and signals
 * a loading bar through onShowLoadingBar. The caller owns the dictionary of collections to tiles:
 * both build paths add to it, and UpdateAppliedFabrics later walks it. GetAppliedFabrics is static
 * and is also used by AppliedTilesItemsContainer's tile buttons to mark which fabrics the current
 * sofa uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using UnityEngine;

namespace Windows.DownPanel
{
    public class CatalogTilesContainer : DownPanelContainerBase
    {
        [SerializeField] private UIFabricCollectionTile _catalogSample;
        /// <summary>
        /// Receives true when a build starts and false when it ends.
        /// </summary>
        public Action<bool> onShowLoadingBar;
        /// <summary>
        /// Invoked with false when a built tile is clicked.
        /// </summary>
        public Action<bool> onSameContanerShow;
        /// <summary>
        /// Mode of the last ShowItems call; it is set before the coroutine resumes past its first
        /// yield.
        /// </summary>
        public bool IsOnlyFabrics;

        public void ShowItems(
            Dictionary<CollectionEntry, UIFabricCollectionTile> dict,
            ICollection<FabricEntry> source,
            HashSet<CollectionEntry> catalogCollections,
            bool onlyFabrics = false)
        {
            // Stops an earlier coroutine build so it cannot keep adding tiles to the dictionary
            // alongside the new one.
            StopAllCoroutines();
            if (onlyFabrics)
            {
                SpawnItemTilesOnlyFabrics(_catalogSample, _content, source, dict);
            }
            else
            {
                StartCoroutine(SpawnItemTiles(_catalogSample, _content, source, dict, catalogCollections));
            }

            IsOnlyFabrics = onlyFabrics;
        }

        private CollectionEntry[] SortCollectionsByName(CollectionEntry[] collectionEntries)
        {
            List<CollectionEntry> collectionEntriesList = collectionEntries.ToList();
            // Ordinal comparison orders by character codes, so "Zeta" sorts before "alpha".
            collectionEntriesList.Sort((a, b) => String.Compare(a.name, b.name, StringComparison.Ordinal));
            return collectionEntriesList.ToArray();
        }
        private void SpawnItemTilesOnlyFabrics(
            UIFabricCollectionTile sample,
            RectTransform container,
            ICollection<FabricEntry> source,
            Dictionary<CollectionEntry, UIFabricCollectionTile> dict)
        {
            sample.gameObject.SetActive(false);
            onShowLoadingBar?.Invoke(true);
            foreach (var uiFabricCollectionTile in dict.Values)
            {
                uiFabricCollectionTile.gameObject.SetActive(false);
            }

            // A new placeholder key with productId -1 stands for the fabrics-only tile. Each call
            // creates another tile, and earlier tiles are only hidden.
            var entry = new CollectionEntry { productId = -1 };
            var tile = UIFabricCollectionTile.Instantiate(sample, container);
            tile.transform.localScale = Vector3.one;
            tile.gameObject.SetActive(true);
            dict.Add(entry, tile);
            tile.Init(new FabricCollectionTileInit()
            {
                downPanel = _downPanelWindow,
                collection = null,
                buttonAction = () =>
                {
                    SelectedCollectionTile = tile;
                    onSameContanerShow?.Invoke(false);
                },
                cellNumber = 0,
                fabrics = source.ToArray(),
                IsShowCompanions = true,
            });
            tile.ShowOnlyFabricTile();
            UpdateFiller();
            onShowLoadingBar?.Invoke(false);
        }

        private IEnumerator SpawnItemTiles(
            UIFabricCollectionTile sample,
            RectTransform container,
            ICollection<FabricEntry> source,
            Dictionary<CollectionEntry, UIFabricCollectionTile> dict,
            HashSet<CollectionEntry> catalogCollections)
        {
            sample.gameObject.SetActive(false);
            onShowLoadingBar?.Invoke(true);
            // Yielding lets the loading bar render before the collection lookup runs.
            yield return null;

            // Uses the supplied catalog collections when given; otherwise derives them from the
            // source fabrics.
            var collections = catalogCollections ?? CollectionsUtils.GetCollectionsByFabricsBySaved(source, true);
            yield return null;

            var sorted = SortCollectionsByName(collections.ToArray());
            foreach (var uiFabricCollectionTile in dict.Values)
            {
                uiFabricCollectionTile.gameObject.SetActive(false);
            }

            // A tile is created only while the dictionary holds i or fewer entries; with an empty
            // dictionary, each sorted collection gets one tile at cell i.
            for (int i = 0; i < sorted.Length; i++)
            {
                if (dict.Count <= i)
                {
                    var tile = UIFabricCollectionTile.Instantiate(sample, container);
                    tile.transform.localScale = Vector3.one;
                    tile.gameObject.SetActive(true);
                    dict.Add(sorted[i], tile);
                    // A copy of i for the button closure; the Where below also uses i, but ToArray
                    // evaluates it immediately.
                    int cellNumber = i;
                    if (tile.gameObject.activeSelf)
                    {
                        // Keeps the source fabrics that have textures and belong to this
                        // collection.
                        var fabrics = source.Where(x => FilterFabric(sorted, i, x)).ToArray();
                        tile.Init(new FabricCollectionTileInit
                        {
                            downPanel = _downPanelWindow,
                            collection = sorted[cellNumber],
                            buttonAction = () =>
                            {
                                SelectedCollectionTile = tile;
                                onSameContanerShow?.Invoke(false);
                                tile.SetTilesAsApplied(GetAppliedFabrics(Session.SessionInfo.CurrentSofa).ToArray());
                            },
                            cellNumber = cellNumber,
                            fabrics = fabrics,
                            IsShowCompanions = true
                        });
                    }

                    // Fires false for each index above 10 and again after the loop; the loop never
                    // yields, so all tiles are built within one frame.
                    if (i > 10)
                    {
                        onShowLoadingBar?.Invoke(false);
                    }
                }
            }

            UpdateFiller();
            onShowLoadingBar?.Invoke(false);
            yield return null;
        }

        /// <summary>
        /// Uses the DataContainer entry for the fabric's id, so the texture check and the
        /// membership test run on the stored entry rather than the passed one.
        /// </summary>
        private static bool FilterFabric(CollectionEntry[] sorted, int i, FabricEntry x)
        {
            FabricEntry fabricEntry = DataContainer.Fabrics[(x.id)];
            return fabricEntry.texturesStorage.Any() && sorted[i].Fabrics.Contains(fabricEntry);
        }

        /// <summary>
        /// Returns the fabrics on the sofa's parts in first-seen order, each once, skipping ids
        /// absent from DataContainer; returns an empty list when the parts are null.
        /// </summary>
        public static List<FabricEntry> GetAppliedFabrics(SofaEntry sofa)
        {
            if (sofa.parts == null)
            {
                return new List<FabricEntry>();
            }

            List<FabricEntry> appliedFabricEntries = new List<FabricEntry>();
            List<CollectionEntry> appliedCollectionEntries = new List<CollectionEntry>();

            HashSet<string> seenFabricIds = new HashSet<string>();

            foreach (var part in sofa.parts)
            {
                if (!seenFabricIds.Contains(part.fabricId))
                {
                    seenFabricIds.Add(part.fabricId);
                    if (DataContainer.Fabrics.ContainsKey(part.fabricId))
                    {
                        var fabricEntry = DataContainer.Fabrics[part.fabricId];
                        var entry = AppliedTilesItemsContainer.GetCollectionByFabricCurrentProject(fabricEntry.productId);
                        if (entry != null && !appliedCollectionEntries.Contains(entry))
                            appliedCollectionEntries.Add(entry);
                        appliedFabricEntries.Add(fabricEntry);
                    }
                }
            }

            return appliedFabricEntries;
        }

        /// <summary>
        /// Marks the applied fabrics on every tile; does nothing when the sofa has no parts or the
        /// dictionary is null or empty.
        /// </summary>
        public void UpdateAppliedFabrics(Dictionary<CollectionEntry, UIFabricCollectionTile> dict, SofaEntry sofa)
        {
            if (sofa.parts == null || dict == null || dict.Empty())
            {
                return;
            }

            List<FabricEntry> appliedFabricEntries = GetAppliedFabrics(sofa);
            foreach (var tile in dict.Values)
            {
                tile.SetTilesAsApplied(appliedFabricEntries.ToArray());
            }
        }
    }
}
