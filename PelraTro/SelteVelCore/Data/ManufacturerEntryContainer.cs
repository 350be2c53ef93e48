/*
 * Stores manufacturers by id, built either from transport DTOs or from deserialized entries. Both
 * paths use one helper that skips empty ids and strips leading spaces from the name.
 */
using System;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using Ru.Seltevel.Data.V2;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data
{
    public class ManufacturerEntryContainer : EntryDictionaryContainer<string, ManufacturerEntry>
    {
        /// <summary>
        /// A null list returns and keeps the old entries; otherwise the container is always
        /// cleared. An exception while reading one DTO ends the loop, but the entries already added
        /// stay.
        /// </summary>
        public void SetEntries(IReadOnlyList<ManufacturerDto> collectionEntries)
        {
            if (collectionEntries == null) return;
            Clear();

            try
            {
                foreach (var c in collectionEntries)
                {
                    AddManufacturerEntry(new ManufacturerEntry()
                    {
                        address = c.Address,
                        email = c.Email,
                        id = c.Id,
                        name = c.Name
                    });
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        
        
        public override void SetEntries(IReadOnlyCollection<ManufacturerEntry> collectionEntries, bool isClear = true)
        {
            if (collectionEntries == null) return;
            if (isClear) Clear();
            foreach (var c in collectionEntries) 
                AddManufacturerEntry(c);
        }

        private void AddManufacturerEntry(ManufacturerEntry manufacturerEntry)
        {
            try
            {
                if (!String.IsNullOrEmpty(manufacturerEntry.id))
                {
                    // Only leading spaces are removed: "  Oak " becomes "Oak ". A null name throws
                    // here, so that entry is not stored.
                    manufacturerEntry.name = manufacturerEntry.name.TrimStart(' ');
                    this[manufacturerEntry.id] = manufacturerEntry;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public ManufacturerEntryContainer(string fileJsonName) : base(fileJsonName)
        {
        }
    }
}
