/*
 * Keeps two kinds of per-user mobile state and stores them as JSON under the user folder: the
 * current project's cart, and for each sofa product a set of extra collection ids to show. Cart
 * edits go through AddCartEntry, UpdateCartEntry and the remove methods. Each edit rewrites the
 * cart file and raises onCartListUpdate or onCartPriceUpdate. UpdateCartEntry, the removals and
 * SaveCartListConfig read CartEntriesDict without a null check, so OpenCartsFromProjectAsync or
 * AddCartEntry must create it first. The file written is chosen by SessionInfo.CurrentProjectId at
 * save time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiCartListWindow.CartListWindow;
using FileExtension.sdk.Tools;
using UnityEngine;
using UniRx.Async;

namespace Session
{
    public static class SessionInfoMobile
    {
        /// <summary>
        /// The last id handed out. It is used only when the cart is empty; otherwise the next id is
        /// the largest key plus one.
        /// </summary>
        private static int cartEntryID;

        /// <summary>
        /// Maps a sofa product id to the collection ids chosen for it. LoadAdditionCollectionView
        /// replaces the whole dictionary.
        /// </summary>
        private static Dictionary<int, HashSet<int>> AdditionCollectionView { get; set; } =
            new Dictionary<int, HashSet<int>>();

        public static Dictionary<int, CartEntry> CartEntriesDict { get; set; }
        private static int currentProject => SessionInfo.CurrentProjectId;

        private const string cartJsonName = "user_cart.json";
        private const string additionCollectionViewJsonName = "addition_collection_view.json";

        /// <summary>
        /// Start with empty delegates so they can be raised without null checks. The bool is true
        /// after removals and false after additions.
        /// </summary>
        public static event Action<bool> onCartListUpdate = delegate { };
        public static event Action onCartPriceUpdate = delegate { };

        public static HashSet<int> GetAdditionCollectionViewBySofaId(int productId)
        {
            var dict = DictExtensions.GetValueOrDefault(AdditionCollectionView, productId);
            // For an unknown sofa this returns a new empty set that is not stored, so changes to
            // it are kept only if passed to UpdateAdditionCollectionView.
            return dict ?? new HashSet<int>();
        }

        public static void UpdateAdditionCollectionView(int productSofaId, HashSet<int> addCollectionsId)
        {
            // The set is stored by reference, and the whole dictionary is saved on every update.
            AdditionCollectionView[productSofaId] = addCollectionsId;
            SaveAdditionCollectionView();
        }

        public static void SaveAdditionCollectionView()
        {
            DeserializerFileUtils.SaveObjectToFile(GetPathToAdditionCollectionViewJson(),
                AdditionCollectionView);
        }

        public static async UniTask LoadAdditionCollectionView()
        {
            AdditionCollectionView = DeserializerFileUtils
                .LoadObjectFromFile<Dictionary<int, HashSet<int>>>(GetPathToAdditionCollectionViewJson());
            // If loading yields null, an empty dictionary is used instead.
            if (AdditionCollectionView == null)
                AdditionCollectionView = new Dictionary<int, HashSet<int>>();
        }


        private static string GetPathToAdditionCollectionViewJson()
        {
            return SessionInfo.PathToUserFolder(additionCollectionViewJsonName);
        }

        public static int AddCartEntry(CartEntry cartEntry)
        {
            if (CartEntriesDict == null)
            {
                CartEntriesDict = new Dictionary<int, CartEntry>();
            }

            // Example: keys {1, 4} give id 5, while an empty cart gives the previous counter plus
            // one.
            if (CartEntriesDict.Count > 0)
            {
                cartEntryID = CartEntriesDict.Keys.Max() + 1;
            }
            else
            {
                cartEntryID++;
            }

            CartEntriesDict.Add(cartEntryID, cartEntry);
            // The entry's own id is overwritten to match its key, because loading rebuilds the
            // keys from these ids.
            CartEntriesDict[cartEntryID].id = cartEntryID;
            SaveAndSendEvent();
            return cartEntryID;
        }

        public static void SaveAndSendEvent()
        {
            SaveCartListConfig();
            onCartListUpdate(false);
        }


        public static void UpdateCartEntry(int id, float quantity)
        {
            if (CartEntriesDict.ContainsKey(id))
            {
                // Rounds to two decimals, e.g. 1.236 becomes 1.24. For an unknown id nothing
                // changes, but the file is still saved and the price event still fires.
                CartEntriesDict[id].quantity = Mathf.Round(quantity * 100) / 100;
            }

            SaveCartListConfig();
            onCartPriceUpdate();
        }


        public static void RemoveCartEntry(int id)
        {
            if (CartEntriesDict.ContainsKey(id))
            {
                CartEntriesDict.Remove(id);
            }

            SaveCartListConfig();
            cartEntryID--;
            onCartListUpdate(true);
        }

        public static void RemoveAllCartEntries()
        {
            CartEntriesDict.Clear();
            SaveCartListConfig();
            cartEntryID = 0;
            onCartListUpdate(true);
        }

        public static void SaveCartListConfig()
        {
            var entries = CartEntriesDict.Values.ToArray();
            // Only the values are saved; their id fields restore the keys when the file is read.
            DeserializerFileUtils.SaveObjectToFile(GetFullPathToProject(currentProject), entries);
        }

        private static string GetFullPathToProject(int projectId)
        {
            // One file per project, named by project id, in a carts subfolder of the user folder.
            return Path.Combine(SessionInfo.PathToUserFolder("carts"), $"{projectId}.json");
        }

        public static async UniTask OpenCartsFromProjectAsync(int projectId)
        {
            // The cart is reset first, so a missing file or a null read leaves an empty cart for
            // this project.
            CartEntriesDict = new Dictionary<int, CartEntry>();
            var path = GetFullPathToProject(projectId);
            if (File.Exists(path))
            {
                if (CartEntriesDict == null) Debug.Log($"Read {path} to Cart");
                var entries = await DeserializerFileUtils.LoadObjectFromThreadAsync<CartEntry[]>(path);
                if (entries != null)
                    CartEntriesDict = entries.ToDictionary(k => k.id, v => v);
            }
        }
    }
}
