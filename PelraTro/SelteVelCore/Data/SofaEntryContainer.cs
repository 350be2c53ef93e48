/*
 * Holds sofa entries by id and keeps local variants created by the user in a separate JSON file in
 * the user folder. Loading stores the server entries, builds each entry's attribute lookup, and
 * then lays the local variants over them by id. Saving splits the values: non-local entries go to
 * the configs file and local variants go to the user file. Texture bytes are taken out of the
 * variants while they are serialized and put back afterward. Entries can also be grouped into
 * variants by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UniRx.Async;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data
{
    public class SofaEntryContainer : EntryDictionaryContainer<string, SofaEntry>
    {
        public void RemoveByIds(IEnumerable<int> listKeys)
        {
            if (listKeys == null) return;
            foreach (var key in listKeys)
                Remove(key.ToString());
        }

        /// <summary>
        /// File name of the local variants, resolved against the user folder by
        /// Session.SessionInfo.PathToUserFolder.
        /// </summary>
        private string SofasVariantsJsonName;

        public override void SetEntries(IReadOnlyCollection<SofaEntry> collectionEntries, bool isClear = true)
        {
            try
            {
                if (isClear) Clear();
                foreach (var sofaEntry in collectionEntries)
                {
                    try
                    {
                        if (sofaEntry != null && !String.IsNullOrEmpty(sofaEntry.id))
                        {
                            this[sofaEntry.id] = sofaEntry;
                            // Attributes are keyed by Name, so a later attribute with the same
                            // name replaces an earlier one.
                            foreach (var attributeDto in sofaEntry.AttributesCombine)
                                sofaEntry.attributeDictionary[attributeDto.Name] = attributeDto;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // This call sits outside both try blocks, so local variants still load if storing the
            // entries failed.
            LoadVariants();
        }
    
        public override async UniTask ReadFromDiskAsync()
        {
            await base.ReadFromDiskAsync();
            // Called again so that variants load even when the base read finds no file and never
            // calls SetEntries. When it does call SetEntries, the same ids are simply assigned a
            // second time.
            LoadVariants();
        }

        public void LoadVariants()
        {
            try
            {
                var path = Session.SessionInfo.PathToUserFolder(SofasVariantsJsonName);
                if (File.Exists(path))
                {
                    var localSofaVariants = JsonConvert.DeserializeObject<List<SofaEntry>>(File.ReadAllText(path));
                    // A variant whose id matches a stored entry replaces that entry.
                    foreach (var l in localSofaVariants)
                        this[l.id] = l;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }


        public override void UploadDataAndClear()
        {
            foreach (var f in Values)
                f?.Unload(true, false);
            Clear();
        }

        public void SaveSofasVariantsJson()
        {
            // Only local variants go to this file; SaveToJson writes the others.
            var sofaEntries = Values.Where(x => x.IsLocalVariant).ToList();
            // The image bytes are detached so the JSON carries no texture data. They must be
            // restored after serialization, so MoveBytesBackToEntries runs at the end, even when
            // the write fails.
            var byteDic = MoveBytesFromEntries(sofaEntries);
            
            var config = new JsonSerializerSettings();
            config.Converters.Add(new StringEnumConverter());
            // The output is always indented, whatever the SaveFormattedJson setting that
            // WriteToDisc uses.
            var str = JsonConvert.SerializeObject(sofaEntries, Formatting.Indented, config);
            var path = Session.SessionInfo.PathToUserFolder(SofasVariantsJsonName);

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(path)))
                    Directory.CreateDirectory(Path.GetDirectoryName(path));

                Assets.Scripts.Utility.FileUtility.WriteFile(path, str);
            }
            catch (Exception e)
            {
                Debug.LogError("DataContainer.SaveSofasVariantsJson(List<SofaEntry>, string, bool) " + e.Message);
            }
            
            MoveBytesBackToEntries(sofaEntries, byteDic);
        }
        
        private Dictionary<string, Dictionary<ImageQuality, byte[]>> MoveBytesFromEntries(List<SofaEntry> entries)
        {
            Dictionary<string, Dictionary<ImageQuality, byte[]>> datas =
                new Dictionary<string, Dictionary<ImageQuality, byte[]>>();
            // Every ImageQuality value is checked for each entry. An entry with no non-null data
            // gets no map entry.
            List<ImageQuality> imageQualities = new List<ImageQuality>((ImageQuality[]) Enum.GetValues(typeof(ImageQuality)));
            entries.ForEach(f =>
            {
                Dictionary<ImageQuality, byte[]> currentImgByteDic = new Dictionary<ImageQuality, byte[]>();
                imageQualities.ForEach(im =>
                {
                    if (f.texturesStorage.ContainsKey(im) && f.texturesStorage[im].Data != null)
                    {
                        currentImgByteDic[im] = f.texturesStorage[im].Data;
                        f.texturesStorage[im].Data = null;
                    }
                });
                
                if(currentImgByteDic.Keys.Count > 0)
                    datas[f.id] = currentImgByteDic;
            });
            return datas;
        }

        private void MoveBytesBackToEntries(List<SofaEntry> entries, Dictionary<string, Dictionary<ImageQuality, byte[]>> dic)
        {
            entries.ForEach(f =>
            {
                if (dic.ContainsKey(f.id) && dic[f.id] != null)
                {
                    foreach (var variantQualityBytesTex in dic[f.id])
                    {
                        // Bytes are restored only for qualities still present in texturesStorage.
                        if (f.texturesStorage != null && f.texturesStorage.ContainsKey(variantQualityBytesTex.Key))
                            f.texturesStorage[variantQualityBytesTex.Key].Data = variantQualityBytesTex.Value;
                    }
                }
            });
        }

        public Dictionary<string, SofaEntry[]> GetSofasVariants()
        {
            return GetSofasVariants(this);
        }

        /// <summary>
        /// Groups entries by name and sorts each group by createdAt, ascending. For example,
        /// entries named "Nord" created at t2 and t1 give "Nord": [t1 entry, t2 entry]. A null
        /// dictionary gives an empty result.
        /// </summary>
        public static Dictionary<string, SofaEntry[]> GetSofasVariants(IDictionary<string, SofaEntry> sofasDictionary)
        {
            if (sofasDictionary == null)
                return new Dictionary<string, SofaEntry[]>();

            Dictionary<string, List<SofaEntry>> sofasVariants = new Dictionary<string, List<SofaEntry>>();

            foreach (var se in sofasDictionary)
            {
                sofasVariants.TryGetValue(se.Value.name, out List<SofaEntry> variants);
                if (variants == null)
                {
                    variants = new List<SofaEntry>();
                    sofasVariants.Add(se.Value.name, variants);
                }
                variants.Add(se.Value);
            }

            return sofasVariants.ToDictionary(pair => pair.Key, pair => pair.Value.OrderBy(x => x.createdAt).ToArray());
        }

        public SofaEntryContainer(string fileJsonName, string sofasVariantsJson) : base(fileJsonName)
        {
            SofasVariantsJsonName = sofasVariantsJson;
        }

        public List<SofaEntry> GetByProductIds(IEnumerable<int> productIds)
        {
            // Results follow the order of productIds, and a repeated id adds its matches again:
            // ids [5, 3] return all sofas with productId 5, then those with 3. Each id scans all
            // values, and 100 is only the initial capacity.
            var result = new List<SofaEntry>(100);
            if (productIds != null)
                foreach (var id in productIds)
                    foreach (var sofa in Values)
                        if (sofa.productId == id)
                            result.Add(sofa);
            return result;
        }
        
        public override void SaveToJson()
        {
            var config = new JsonSerializerSettings();
            config.Converters.Add(new StringEnumConverter());
            // Local variants stay out of the configs file; SaveSofasVariantsJson writes them
            // separately.
            var ifIsNotLocal = Values.Where(x => !x.IsLocalVariant);
            WriteToDisc(ifIsNotLocal, config);

            SaveSofasVariantsJson();
        }
    }
}
