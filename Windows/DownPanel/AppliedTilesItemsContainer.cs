/*
 * Shows one tile per fabric collection used on a sofa's parts, reusing a pool of tile instances.
 * ShowItems hands the serialized prefab, the content container and the pool to SpawnAppliedTiles.
 * SpawnAppliedTiles takes each part's fabric id once, keeps the fabrics that are shown and belong
 * to the current project, and maps them to collections. The set laid out last is kept in
 * _allAppliesCollections. When the new set matches it, active tiles only get their applied markers
 * refreshed instead of being rebuilt. The project lookups read Session.SessionInfo and
 * DataContainer, so both must be loaded before a call.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using Google.Protobuf.Collections;
using UnityEngine;

namespace Windows.DownPanel
{
    public class AppliedTilesItemsContainer : DownPanelContainerBase
    {
        [SerializeField] private UIFabricCollectionTile sample;
        /// <summary>
        /// Collections from the last full rebuild, compared with the new set to decide whether the
        /// tiles can be refreshed in place.
        /// </summary>
        private List<CollectionEntry> _allAppliesCollections = new List<CollectionEntry>();
        /// <summary>
        /// Pool of tile instances; it grows as needed, and surplus entries are deactivated rather
        /// than removed.
        /// </summary>
        private readonly List<UIFabricCollectionTile> _appliedTiles = new List<UIFabricCollectionTile>();

        public void ShowItems(SofaEntry sofa)
        {
            SpawnAppliedTiles(sample, _content, sofa, _appliedTiles);
        }

        private void SpawnAppliedTiles(UIFabricCollectionTile prefab, RectTransform container, SofaEntry sofa, List<UIFabricCollectionTile> list)
        {
            if (sofa == null) return;

            List<FabricEntry> appliedFabricEntries = new List<FabricEntry>();
            List<CollectionEntry> appliedCollectionEntries = new List<CollectionEntry>();

            // The prefab sits in the same container, so it is hidden to keep it from showing as an
            // extra tile.
            prefab.gameObject.SetActive(false);
            
            if (sofa.parts == null)
            {
                return;
            }

            // Several parts can share a fabric; the set makes each id processed once, e.g. parts
            // with fabric ids A, A, B give two lookups.
            HashSet<string> seenFabricIds = new HashSet<string>();

            foreach (var part in sofa.parts)
            {
                if (!seenFabricIds.Contains(part.fabricId))
                {
                    seenFabricIds.Add(part.fabricId);
                    var fabricEntry = DataContainer.Fabrics.GetValueOrDefault(part.fabricId);
                    if (fabricEntry != null && fabricEntry.IsShow && fabricEntry.IsShowByTextures &&
                       GetProductInCurrentProject(fabricEntry.productId))
                    {
                        var entry = GetCollectionByFabricCurrentProject(fabricEntry.productId);
                        // Collections are kept distinct, but a fabric whose collection is not
                        // found still counts as applied.
                        if (entry != null && !appliedCollectionEntries.Contains(entry)) appliedCollectionEntries.Add(entry);
                        appliedFabricEntries.Add(fabricEntry);
                    }
                }
            }

            // With no applied fabrics every pooled tile is hidden, and _allAppliesCollections is
            // left unchanged.
            if (appliedFabricEntries.Count == 0)
            {
                for (int i = 0; i < list.Count; i++)
                    list[i].gameObject.SetActive(false);

                return;
            }
            
            // While painting drag is enabled, the tile layout is left untouched.
            if (UISofaPainting.IsEnableDragging)
            {
                return;
            }

            // Counts collections that differ between the previous and new sets: start from the
            // larger count and subtract each previous collection also in the new set. Previous
            // {A,B} and new {A,B} give 2-2=0; previous {A} and new {A,B} give 2-1=1, forcing a
            // rebuild.
            int variousCollections = Mathf.Max(_allAppliesCollections.Count, appliedCollectionEntries.Count);

            _allAppliesCollections.ForEach(x =>
            {
                if (appliedCollectionEntries.Contains(x)) variousCollections--;
            });

            if (variousCollections == 0)
            {
                
                // Same set: each visible tile is given the applied fabrics that belong to its own
                // collection.
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].gameObject.activeSelf)
                    {
                        list[i].SetTilesAsApplied(appliedFabricEntries.FindAll(x =>
                            list[i].GetCollection().Fabrics.Contains(DataContainer.Fabrics[x.id])).ToArray());
                    }
                }
                
                return;
            }

            // Drops null collections and collections whose own product is not content of the
            // current project.
            appliedCollectionEntries = appliedCollectionEntries.Where(GetProductInCurrentProject).ToList();

            // Stored as a copy, so later changes to the local list do not alter the remembered
            // set.
            _allAppliesCollections = new List<CollectionEntry>(appliedCollectionEntries);

            // All tiles are hidden first, and then only the first N are reactivated for the N
            // collections.
            for (int i = 0; i < list.Count; i++)
                list[i].gameObject.SetActive(false);
            
            for (int i = 0; i < appliedCollectionEntries.Count; i++)
            {
                CollectionEntry appliedCollectionEntry = appliedCollectionEntries[i];
                // The pool grows by one tile whenever the index reaches its size.
                if (list.Count <= i)
                {
                    var tile = UIFabricCollectionTile.Instantiate(prefab, container);
                    tile.transform.localScale = Vector3.one;
                    list.Add(tile);
                }

                if (appliedCollectionEntry != null)
                {
                    var uiTile = list[i];
                    uiTile.gameObject.SetActive(true);
                    // The tile receives every visible current-project fabric of the collection,
                    // not just the applied ones.
                    var entries = appliedCollectionEntry.Fabrics.Where(fabricEntry => GetProductInCurrentProject(fabricEntry.productId) && fabricEntry.IsShow && fabricEntry.IsShowByTextures).ToArray();
                    uiTile.Init(new FabricCollectionTileInit
                    {
                        downPanel = _downPanelWindow,
                        collection = appliedCollectionEntry,
                        cellNumber = i,
                        fabrics = entries,
                        buttonAction = () =>
                        {
                            // On click the applied fabrics are recomputed from the session's
                            // current sofa, not from the sofa passed to ShowItems.
                            var appliedFabrics = CatalogTilesContainer.GetAppliedFabrics(Session.SessionInfo.CurrentSofa);
                            uiTile.SetTilesAsApplied(appliedFabrics.ToArray());
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns the first collection, in DataContainer.Collections enumeration order, whose
        /// fabricProductId contains the id as text and whose product is content of the current
        /// project; returns null when none matches.
        /// </summary>
        public static CollectionEntry GetCollectionByFabricCurrentProject(int fabricProductId)
        {
            string fabricProductIdString = fabricProductId.ToString();
            foreach (var entry in DataContainer.Collections.Values)
            {
                if (entry.fabricProductId.Contains(fabricProductIdString) &&
                    Session.SessionInfo.CurrentProject.IsContentProduct(entry.productId))
                {
                    return entry;
                }
            }

            return null;
        }

        private static bool GetProductInCurrentProject(CollectionEntry entry)
        {
            return entry != null && GetProductInCurrentProject(entry.productId);
        }
        
        /// <summary>
        /// Re-fetches the project from ProjectsCollection by the current project's id; returns
        /// false when there is no current project.
        /// </summary>
        private static bool GetProductInCurrentProject(int productId)
        {
            var currentProject = Session.SessionInfo.CurrentProject;
            return currentProject != null &&
                   Session.SessionInfo.ProjectsCollection.GetProjectById(currentProject.Id).IsContentProduct(productId);
        }
    }
}
