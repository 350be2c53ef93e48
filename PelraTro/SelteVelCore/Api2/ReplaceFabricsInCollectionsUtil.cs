/*
 * Rewrites each collection entry's fabric references from offer ids to product ids, in place.
 * Fabric entries are first grouped by BaseOfferOrOfferId, because one offer can map to several
 * products. Each project's product ids go into a set, and each collection is tied to the first
 * project containing its product. For every fabric id, a grouped entry whose product is in that
 * same project wins and is flagged InProject. Otherwise the first entry with a non-empty OfferId
 * is used, falling back to the first entry in the group. Failures are logged per fabric entry or
 * per collection, and processing continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using FileExtension.sdk.Tools;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;
using UnityEngine;

#nullable enable
namespace PelraTro.SelteVelCore.Api2
{
    public class ReplaceFabricsInCollectionsUtil
    {
        public static void ReplaceInCollectionsOfferIdToProductId(IReadOnlyCollection<ProjectDto> projects,
            IDictionary<string, CollectionEntry> collectionEntries, IDictionary<string, FabricEntry> fabricEntries)
        {
            // Grouped lists keep the enumeration order of fabricEntries, which later decides the
            // fallback choice.
            var fabricEntriesByOfferId = new Dictionary<string, List<FabricEntry>>();
            foreach (var fabricEntry in fabricEntries.Values)
            {
                try
                {
                    // An entry without a key is logged and left out of every group.
                    if (string.IsNullOrEmpty(fabricEntry.BaseOfferOrOfferId))
                        throw new Exception($"fabricEntry.BaseOfferOrOfferId empty {fabricEntry.productId}");
                    if (!fabricEntriesByOfferId.ContainsKey(fabricEntry.BaseOfferOrOfferId))
                        fabricEntriesByOfferId[fabricEntry.BaseOfferOrOfferId] = new List<FabricEntry>();
                    fabricEntriesByOfferId[fabricEntry.BaseOfferOrOfferId].Add(fabricEntry);
                }
                catch (Exception e)
                {
                    DebugCustom.LogException(e);
                }
            }


            var projectsProducts = new List<ProjectProducts>();
            foreach (var projectDto in projects)
            {
                // A set of each project's product ids keeps the membership checks below
                // constant-time.
                projectsProducts.Add(new ProjectProducts
                {
                    products = projectDto.Products.ToHashSet(x => x.ProductId)
                });
            }


            foreach (var collectionEntry in collectionEntries.Values)
            {
                // pp stays null when no project contains the collection's product, and then only
                // the fallback path can match.
                ProjectProducts? pp = null;
                foreach (var projectProducts in projectsProducts)
                {
                    if (projectProducts.products.Contains(collectionEntry.productId))
                    {
                        pp = projectProducts;
                        break;
                    }
                }


                try
                {
                    var targetIds = new List<string>();
                    foreach (var fabricId in collectionEntry.fabricIds)
                    {
                        // A fabric id with no group gives null entries, which ends in the warning
                        // below.
                        var entries = DictExtensions.GetValueOrDefault(fabricEntriesByOfferId, fabricId);
                        bool isFind = false;
                        // isFind marks a match inside the project, and finded marks that any
                        // product id was produced at all.
                        bool finded = false;
                        if (pp != null && entries != null)
                        {
                            foreach (var fabricEntry in entries)
                            {
                                if (pp.products.Contains(fabricEntry.productId))
                                {
                                    targetIds.Add(fabricEntry.productId.ToString());
                                    fabricEntry.InProject = true;
                                    isFind = true;
                                    finded = true;
                                    break;
                                }
                            }
                        }

                        // For example, offer "A" groups product 10 (empty OfferId) and product 11
                        // (OfferId set). If the project holds 10, the target is "10". Otherwise
                        // the fallback picks 11, and if neither had an OfferId it would pick 10.
                        if (entries != null && isFind == false)
                        {
                            var offerEntry = entries.FirstOrDefault();
                            foreach (var fabricEntry in entries)
                            {
                                if (string.IsNullOrEmpty(fabricEntry.OfferId) == false)
                                {
                                    offerEntry = fabricEntry;
                                    break;
                                }
                            }

                            // offerEntry is null only when the group is empty.
                            if (offerEntry != null)
                            {
                                targetIds.Add(offerEntry.productId.ToString());
                                finded = true;
                            }
                        }


                        // Unmatched fabric ids are skipped, so fabricProductId can be shorter than
                        // fabricIds.
                        if (!finded)
                        {
                            Debug.LogWarning($"Dont dind fabric OfferId {fabricId} in collection {collectionEntry.productId}");
                        }
                    }

                    // This assignment happens only if the whole loop finishes, so an exception
                    // leaves the entry's previous fabricProductId in place.
                    collectionEntry.fabricProductId = targetIds.ToArray();
                }
                catch (Exception e)
                {
                    DebugCustom.LogException(new Exception($"{collectionEntry.productId} + {collectionEntry.name} + {e.Message}"));
                }
            }
        }

        /// <summary>
        /// This holds one project's product id set, searched per collection entry.
        /// </summary>
        class ProjectProducts
        {
            public HashSet<int> products = new HashSet<int>();
        }
    }
}
