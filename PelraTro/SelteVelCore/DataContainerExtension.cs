/*
 * Filters the global data containers down to what the session's current project shows. Sofas match
 * by product id in the project or by a variant project id equal to the project's id, while fabrics
 * match by product id only. Collections are deduplicated by BaseOfferOnChildOfferId, and the
 * project's ShowAllFabricsBool attribute decides whether every shown collection is added or only
 * the project's content products.
 */
using System.Collections.Generic;
using PelraTro.SelteVelCore.Data.Entry;
using Session;

namespace PelraTro.SelteVelCore
{
    public static class DataContainerExtension
    {
        
        public static List<SofaEntry> GetSofasOnlyCurrentProject()
        {
            var projectSofas = SessionInfo.CurrentProject.Products;
            // Capacity 100 is only a starting size; the list grows past it.
            var list = new List<SofaEntry>(100);
            foreach (SofaEntry sofaEntry in DataContainer.Sofas.Values)
            {
                if (projectSofas.Contains(sofaEntry.productId) || sofaEntry.variantProjectId == SessionInfo.CurrentProject.Id)
                {
                    list.Add(sofaEntry);
                }
            }
            return list;
        }

        public static ICollection<CollectionEntry> GetShowCollections()
        {
            // По baseOfferId определяем дубликаты
            var products = new Dictionary<string, CollectionEntry>();
            ICollection<CollectionEntry> collections = DataContainer.Collections.Values;

            // When this flag is false, only the project pass below adds collections.
            SessionInfo.CurrentProject.TryGetAttributeBool(Api2.ProjectAttributesKeys.ShowAllFabricsBool, out bool showAllFabrics);
            if (showAllFabrics)
            {
                foreach (var collectionEntry in collections)
                {
                    if (collectionEntry.IsShow)
                    {
                        products[collectionEntry.BaseOfferOnChildOfferId] = collectionEntry;
                    }
                }
            }

            // Runs after the show-all pass, so a project product replaces any earlier entry with
            // the same base offer id; e.g. two shown collections sharing one base offer id leave
            // only the one written last.
            foreach (var collectionEntry in collections)
            {
                if (collectionEntry.IsShow &&
                    SessionInfo.CurrentProject.IsContentProduct(collectionEntry.productId))
                {
                    products[collectionEntry.BaseOfferOnChildOfferId] = collectionEntry;
                }
            }
            
            return products.Values;
        }

        public static List<FabricEntry> GetFabricsCurrentProject()
        {
            var projectFabrics = SessionInfo.CurrentProject.Products;
            var list = new List<FabricEntry>(100);
            foreach (FabricEntry fabricEntry in DataContainer.Fabrics.Values)
            {
                if (projectFabrics.Contains(fabricEntry.productId))
                {
                    list.Add(fabricEntry);
                }
            }
            return list;
        }
    }
}
