/*
 * Holds fabric entries by id and also by name, in a static dictionary shared by every instance.
 * Loading clears both maps when asked, and the name map keeps the first entry seen for each name.
 * Saving writes only fabrics with a positive productId. A lazily created placeholder with
 * productId 0 serves as the default fabric.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data
{
    public class FabricsEntryContainer : EntryDictionaryContainer<string, FabricEntry>
    {
        public void RemoveByIds(IEnumerable<int> listKeys)
        {
            if (listKeys == null) return;
            foreach (var key in listKeys)
                Remove(key.ToString());
        }
        
        /// <summary>
        /// Static, so every FabricsEntryContainer instance reads and clears the same name map.
        /// </summary>
        private static Dictionary<string, FabricEntry> FabricsByName = new Dictionary<string, FabricEntry>();
        private FabricEntry _defaultFabricEntry;
        private const string TechFabricId = "Tech01";

        public FabricEntry GetDefaultFabric()
        {
            // Created once per instance on first call and never added to the container.
            if (_defaultFabricEntry == null) 
                _defaultFabricEntry = new FabricEntry() {productId = 0, name = "None", Disabled = true, showInCatalog = false};
            return _defaultFabricEntry;
        }
        
        public FabricEntry GetByName(string name)
        {
            // A null name makes Dictionary.TryGetValue throw.
            if (FabricsByName.TryGetValue(name, out var resultFabric))
                return resultFabric;
            return null;
        }
        
        public override void SaveToJson()
        {
            // Пушим в сохранение только фабрики с productId больше 0
            SaveOnlyPositiveProductId();
        }
        
        private void SaveOnlyPositiveProductId()
        {
            var config = new JsonSerializerSettings();
            config.Converters.Add(new StringEnumConverter());
            // Fabrics with productId 0 or below, such as the default placeholder, are left out of
            // the file.
            WriteToDisc(Values.Where(x => x.productId > 0), config);
        }

        public override void SetEntries(IReadOnlyCollection<FabricEntry> fabricsList, bool isClear = true)
        {
            if (isClear)
            {
                Clear();
                FabricsByName.Clear();
            }

            foreach (var fabricEntry in fabricsList)
            {
                try
                {
                    if (!String.IsNullOrEmpty(fabricEntry.id))
                    {
                        this[fabricEntry.id] = fabricEntry;
                        // A name keeps its first entry: if fabric "1" and then fabric "2" are both
                        // named "Linen", GetByName("Linen") returns "1", while a repeat of id "1"
                        // replaces it. A null name throws here after the id map is already
                        // updated, so that fabric is stored by id only.
                        if (!FabricsByName.TryGetValue(fabricEntry.name, out var byName) || byName.id == fabricEntry.id)
                            FabricsByName[fabricEntry.name] = fabricEntry;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                } 
            }
        }

        public override void UploadDataAndClear()
        {
            foreach (var f in Values)
            {
                f?.Unload();
            }
            Clear();
            FabricsByName.Clear();
        }

        public FabricsEntryContainer(string fileJsonName) : base(fileJsonName)
        {
        }
        
        public FabricsEntryContainer() : base("")
        {
        }
    }
}
