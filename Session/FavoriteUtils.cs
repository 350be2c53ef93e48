/*
 * Works out the current project's favorites from SessionInfo.FavoriteFabrics and the DataContainer
 * lookups. A collection counts as favorite when every one of its fabrics is a favorite. Favorites
 * outside such collections are returned as single fabrics. The favorite count adds those two
 * sizes, so a fully favorited collection counts once rather than once per fabric.
 */
using System.Collections.Generic;
using System.Linq;
using FileExtension.sdk.Tools;
using PelraTro.SelteVelCore;

namespace Session
{
    public static class FavoriteUtils
    {
        public static int GetFavoriteCount()
        {
            var favoriteCollections = GetFavoriteCollectionsFull();
            var allSingleFavorite = GetFavoriteFabricsWithoutCollection();
            // For example, one collection of 3 fabrics that are all favorited, plus 2 other
            // favorites, gives 1 + 2 = 3.
            return favoriteCollections.Count + allSingleFavorite.Count;
        }

        /// <summary>
        /// A collection with no fabrics returns true, because the loop never finds a missing
        /// favorite.
        /// </summary>
        public static bool IsAllCollectionFavorite(CollectionEntry abstractCollection)
        {
            var favorites = SessionInfo.FavoriteFabrics.GetProductsByProject(SessionInfo.CurrentProject.Id);
            foreach (var fabricEntry in abstractCollection.Fabrics)
            {
                if (!favorites.Contains(fabricEntry.productId.ToString()))
                {
                    return false;
                }
            }

            return true;
        }
        public static List<FabricEntry> GetFavoriteFabricsWithoutCollection()
        {
            var collections = GetFavoriteCollectionsFull();
            var favorites = SessionInfo.FavoriteFabrics.GetProductsByProject(SessionInfo.CurrentProject.Id);

            // Gathers only the ids of collections that are fully favorited, so favorites from
            // partly favorited collections still count as single fabrics.
            var allFabricsFromCollections = new HashSet<string>();
            foreach (var collection in collections)
            {
                foreach (var productId in collection.fabricProductId)
                {
                    allFabricsFromCollections.Add(productId);
                }
            }

            // A set, so the same fabric entry is added only once.
            var allSingleFavorite = new HashSet<FabricEntry>();
            foreach (var productId in favorites)
            {
                if (!allFabricsFromCollections.Contains(productId))
                {
                    // Favorite ids with no entry in DataContainer.Fabrics are skipped.
                    var fabric = DataContainer.Fabrics.GetValueOrDefault(productId);
                    if (fabric != null)
                    {
                        allSingleFavorite.Add(fabric);
                    }
                }
            }

            return allSingleFavorite.ToList();
        }
        public static List<CollectionEntry> GetFavoriteCollectionsFull()
        {
            var projectFabrics = SessionInfo.FavoriteFabrics.GetProductsByProject(SessionInfo.CurrentProject.Id);
            var favoriteCountByCollection = new Dictionary<string, int>();
            foreach (var fabricId in projectFabrics)
            {
                var fabricEntry = DataContainer.Fabrics.GetValueOrDefault(fabricId);
                if (fabricEntry != null)
                {
                    var collection = DataContainer.Collections.GetValueOrDefault(fabricEntry.collectionIdProduct.ToString());
                    if (collection != null)
                    {
                        // A collection not seen before starts at zero, then is incremented once
                        // per favorited fabric it owns.
                        var itemCount = DictExtensions.GetValueOrDefault(favoriteCountByCollection, collection.id);
                        itemCount++;
                        favoriteCountByCollection[collection.id] = itemCount;
                    }
                }
            }

            var resultCollection = new HashSet<CollectionEntry>();
            foreach (var kvp in favoriteCountByCollection)
            {
                var collection = DataContainer.Collections.GetValueOrDefault(kvp.Key);
                // A collection qualifies only when its favorite count equals its number of product
                // ids. For example, 4 favorites out of 4 ids qualifies, while 3 out of 4 does not.
                if (collection != null
                    && collection.fabricProductId.Length == kvp.Value)
                {
                    resultCollection.Add(collection);
                }
            }

            return resultCollection.ToList();
        }
    }
}
