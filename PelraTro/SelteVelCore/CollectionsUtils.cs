/*
 * Links fabrics, collections and sofas held in DataContainer to each other and to the current
 * session project. UpdateInFabricsCollectionId writes each fabric's owning collection id, which
 * GetCollectionsByFabricsBySaved later reads back; GetCollectionsByFabrics instead scans every
 * collection's fabric id list. Several lookups drop entries whose IsShow is false, and lookups of
 * missing ids are logged or skipped rather than thrown.
 */
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;

namespace PelraTro.SelteVelCore
{
    public static class CollectionsUtils
    {
        public static bool FabricsIsShow(FabricEntry fabricEntry)
        {
            var texturesStorage = fabricEntry.texturesStorage;

            if (texturesStorage != null && fabricEntry.IsShow)
            {
                // && binds tighter than ||, so both Art and LowArt, or both HQ and LQ, must be
                // present; for example, having only Art and HQ gives false.
                if (texturesStorage.ContainsKey(ImageQuality.Art) && texturesStorage.ContainsKey(ImageQuality.LowArt) ||
                texturesStorage.ContainsKey(ImageQuality.HQ) && texturesStorage.ContainsKey(ImageQuality.LQ))
                {
                    return true;
                }
            }

            return false;
        }

        public static List<FabricEntry> GetFabricsInCollection(CollectionEntry collectionEntry)
        {
            var fabricEntriesRes = new List<FabricEntry>();
            foreach (var id in collectionEntry.fabricProductId)
            {
                // Ids become string keys for the lookup. A missing fabric is logged and skipped
                // and a hidden one is left out, so the result can be shorter than the id list
                // while keeping its order.
                var result = DataContainer.Fabrics.GetValueOrDefault($"{id}");
                if (result == null)
                {
                    DebugCustom.LogException(new Exception($"Dont find fabricId = {id} in collectionEntry = {collectionEntry.id}"));
                    continue;
                }

                if (result.IsShow)
                {
                    fabricEntriesRes.Add(result);
                }
            }

            return fabricEntriesRes;
        }


        public static async UniTask UpdateInFabricsCollectionId() {
            // The loops run on a thread-pool thread and control returns to the main thread at the
            // end, so the caller resumes on the main thread.
            await UniTask.SwitchToTaskPool();

            foreach (var collection in DataContainer.Collections.Values)
            {
                foreach (var fabricId in collection.fabricProductId)
                {
                    var fabric = DataContainer.Fabrics.GetValueOrDefault(fabricId);
                    if (fabric != null) {
                        // When a fabric id appears in several collections, the collection
                        // enumerated last wins.
                        fabric.collectionIdProduct = collection.productId;
                    }
                }
            }

            await UniTask.SwitchToMainThread();
        }

        public static HashSet<CollectionEntry> GetCollectionsByFabricsBySaved(this IEnumerable<FabricEntry> fabricEntries, bool onlyProject = true)
        {
            var project = Session.SessionInfo.CurrentProject;

            var collectionEntries = new HashSet<CollectionEntry>();

            foreach (var fabricEntry in fabricEntries)
            {
                if (fabricEntry == null) continue;
                // With onlyProject true, the current project must contain both the fabric and its
                // collection; with false, both checks are skipped.
                if (onlyProject && !project.IsContentProduct(fabricEntry.productId)) continue;

                if (fabricEntry.IsShow && fabricEntry.collectionIdProduct != null)
                {
                    // The nullable collection id is turned into its string form to match the
                    // dictionary key, and the HashSet collapses a collection reached through
                    // several fabrics.
                    var collectionEntry = DataContainer.Collections.GetValueOrDefault(fabricEntry.collectionIdProduct.Value + "");

                    if (onlyProject && !project.IsContentProduct(collectionEntry?.productId)) continue;

                    if(collectionEntry != null && collectionEntry.IsShow)
                        collectionEntries.Add(collectionEntry);
                }
            }

            return collectionEntries;
        }

        public static HashSet<CollectionEntry> GetCollectionsByFabrics(IEnumerable<FabricEntry> fabricEntries)
        {
            var dictByName = new Dictionary<string, List<CollectionEntry>>();
            // Records fabric ids already matched, so a fabric listed in two collections counts
            // only for the first one enumerated.
            var hashKeyFabricId = new HashSet<string>();
            foreach (var fabricEntry in fabricEntries)
            {
                foreach (var collectionEntry in DataContainer.Collections.Values)
                {
                    foreach (var fabricId in collectionEntry.fabricProductId)
                    {
                        if (fabricEntry.id == fabricId && !hashKeyFabricId.Contains(fabricId))
                        {
                            hashKeyFabricId.Add(fabricId);
                            // Collections are grouped by name, and a collection is added to its
                            // group once for each matching fabric.
                            var list = DictExtensions.GetValueOrDefault(dictByName, collectionEntry.name);
                            if (list == null)
                            {
                                list = new List<CollectionEntry>();
                                dictByName[collectionEntry.name] = list;
                            }

                            list.Add(collectionEntry);
                        }
                    }
                }
            }

            var res = new HashSet<CollectionEntry>();
            foreach (var entriesValue in dictByName.Values)
            {
                if (entriesValue.Any())
                {
                    CollectionEntry findEntry = null;
                    // The first entry is the default, then any later entry with a fabric in the
                    // project replaces it; for group [A, B, C] with in-project fabrics in B and C
                    // this yields C, and with none it yields A.
                    foreach (var collectionEntry in entriesValue)
                    {
                        if (findEntry == null)
                        {
                            findEntry = collectionEntry;
                            continue;
                        }

                        foreach (var fabric in collectionEntry.Fabrics)
                        {
                            if (fabric.InProject)
                            {
                                findEntry = collectionEntry;
                                break;
                            }
                        }
                    }

                    res.Add(findEntry);
                }
            }

            return res;
        }


        public static bool IsCollectionUsingToSofa(this CollectionEntry collectionEntry) {
            var res = false;
            if (collectionEntry != null)
            {
                var sofaEntryList = new List<SofaEntry>();
                // Only sofas of the current project are checked, and a null collection gives
                // false.
                var sofas = DataContainerExtension.GetSofasOnlyCurrentProject();
                foreach (var sofa in sofas)
                {
                    var collections = sofa.GetAppliedCollections();
                    if (collections != null)
                    {
                        if (collections.Contains(collectionEntry))
                        {
                            sofaEntryList.Add(sofa);
                        }
                    }
                }

                // True once at least one such sofa applies the collection.
                res = sofaEntryList.Count > 0;
            }

            return res;
        }
    }

    public class FabricCollectionExtensions
    {
        public FabricCollectionExtensions() { }
    }
}
