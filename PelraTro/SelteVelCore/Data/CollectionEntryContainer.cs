/*
 * Loads collection entries into a string-keyed container. An entry is stored only if it has an id
 * and at least one fabric id, and a warning is logged for each missing id, fabric list or texture
 * storage. Entries are sorted by name before they are inserted. An error on one entry is logged
 * and the rest still load. Unloading releases each stored entry before clearing.
 */
using System;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data
{
    public class CollectionEntryContainer : EntryDictionaryContainer<string, CollectionEntry>
    {
        /// <summary>
        /// Each int becomes its decimal string, so 42 removes the key "42". A null list is ignored.
        /// </summary>
        public void RemoveByIds(IEnumerable<int> listKeys)
        {
            if (listKeys == null) return;
            foreach (var key in listKeys)
                Remove(key.ToString());
        }

        public override void SetEntries(IReadOnlyCollection<CollectionEntry> collectionEntries, bool isClear = true)
        {
            if (isClear) Clear();

            // 20.03.2022 Временная фиксация проблемы бэка
            var collectionSort = new List<CollectionEntry>(collectionEntries);
            // Null entries and null names both compare as null, which String.Compare orders before
            // any string, so they come first.
            collectionSort.Sort((x, y) => String.Compare(x?.name, y?.name, StringComparison.Ordinal));
            foreach (var collectionEntry in collectionSort)
            {
                try
                {
                    if (collectionEntry == null)
                        continue;
                    // An entry with no fabric ids gets a warning below but is not stored. A null
                    // fabricIds array throws here and the catch logs it.
                    if (!String.IsNullOrEmpty(collectionEntry.id) && collectionEntry.fabricIds.Length != 0)
                        this[collectionEntry.id] = collectionEntry;
                    if (String.IsNullOrEmpty(collectionEntry.id))
                        Debug.LogWarning("collectionEntry.id == null " + collectionEntry.productId + " - " + collectionEntry.name);
                    if(collectionEntry.fabricIds.Empty())
                        Debug.LogWarning("collectionEntry.fabricIds Empty " + collectionEntry.productId + " - " + collectionEntry.name);
                    if(collectionEntry.texturesStorage.Empty())
                        Debug.LogWarning("collectionEntry.texturesStorage.Empty " + collectionEntry.productId + " - " + collectionEntry.name);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                } 
            }

            if (Count == 0)
                Debug.Log("Collections is empty Fabrics or texturesStorage");
        }

        public override void UploadDataAndClear()
        {
            foreach (var collectionEntry in Values)
                collectionEntry?.Unload();

            Clear();
        }

        public CollectionEntryContainer(string fileJsonName) : base(fileJsonName)
        {
        }
        
        /// <summary>
        /// With an empty file name, the base path resolves to the configs folder followed by "/".
        /// </summary>
        public CollectionEntryContainer() : base("")
        {
        }
    }
}
