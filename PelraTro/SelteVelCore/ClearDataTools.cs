/*
 * Resets in-memory session state: favorite and watched lists, then the current sofa, collection,
 * fabric and project. ClearAllData does both resets but leaves DataContainer alone, which only
 * ClearDataContainer empties.
 */
namespace PelraTro.SelteVelCore {
    public class ClearDataTools
    {
        public static void ClearAllData() {
            ClearFavoritesInMemory();
            ClearSessionInfo();
        }

        public static void ClearFavoritesInMemory() {
            // Favorite fabrics are emptied in place, while the other three lists are set to null
            // instead.
            Session.SessionInfo.FavoriteFabrics.ClearAll();
            Session.SessionInfo.FavoriteSofas = null;
            Session.SessionInfo.WatchedFabrics = null;
            Session.SessionInfo.WatchedSofas = null;
        }

        public static void ClearSessionInfo() {
            Session.SessionInfo.CurrentSofa = null;
            Session.SessionInfo.CurrentCollection = null;
            Session.SessionInfo.CurrentFabric = null;
            Session.SessionInfo.CurrentProject = null;
        }

        public static void ClearDataContainer() {
            DataContainer.ClearAll();
        }
    }
}
