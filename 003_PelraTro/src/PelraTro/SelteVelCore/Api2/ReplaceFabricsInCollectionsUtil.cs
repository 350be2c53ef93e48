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
            var fabricEntriesPrc = new Dictionary<string, List<FabricEntry>>();
            foreach (var fabricEntry in fabricEntries.Values)
            {
                try
                {
                    if (string.IsNullOrEmpty(fabricEntry.BaseOfferOrOfferId))
                        throw new Exception($"fabricEntry.BaseOfferOrOfferId empty {fabricEntry.productId}");
                    if (!fabricEntriesPrc.ContainsKey(fabricEntry.BaseOfferOrOfferId))
                        fabricEntriesPrc[fabricEntry.BaseOfferOrOfferId] = new List<FabricEntry>();
                    fabricEntriesPrc[fabricEntry.BaseOfferOrOfferId].Add(fabricEntry);
                }
                catch (Exception e)
                {
                    DebugCustom.LogException(e);
                }
            }


            var projectProductses = new List<ProjectProducts>();
            foreach (var projectDto in projects)
            {
                projectProductses.Add(new ProjectProducts
                {
                    products = projectDto.Products.ToHashSet(x => x.ProductId)
                });
            }


            foreach (var collectionEntry in collectionEntries.Values)
            {
                ProjectProducts? pp = null;
                foreach (var projectProductse in projectProductses)
                {
                    if (projectProductse.products.Contains(collectionEntry.productId))
                    {
                        pp = projectProductse;
                        break;
                    }
                }


                try
                {
                    var targetIds = new List<string>();
                    foreach (var fabricId in collectionEntry.fabricIds)
                    {
                        var entries = DictExtensions.GetValueOrDefault(fabricEntriesPrc, fabricId);
                        bool isFind = false;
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

                        if (entries != null && isFind == false)
                        {
                            var entryEntry = entries.FirstOrDefault();
                            foreach (var fabricEntry in entries)
                            {
                                if (string.IsNullOrEmpty(fabricEntry.OfferId) == false)
                                {
                                    entryEntry = fabricEntry;
                                    break;
                                }
                            }

                            if (entryEntry != null)
                            {
                                targetIds.Add(entryEntry.productId.ToString());
                                finded = true;
                            }
                        }


                        if (!finded)
                        {
                            Debug.LogWarning($"Dont dind fabric OfferId {fabricId} in collection {collectionEntry.productId}");
                        }
                    }

                    collectionEntry.fabricProductId = targetIds.ToArray();
                }
                catch (Exception e)
                {
                    DebugCustom.LogException(new Exception($"{collectionEntry.productId} + {collectionEntry.name} + {e.Message}"));
                }
            }
        }

        class ProjectProducts
        {
            public HashSet<int> products = new HashSet<int>();
        }
    }
}
