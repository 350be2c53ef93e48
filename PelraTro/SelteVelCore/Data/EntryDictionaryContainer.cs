/*
 * Base for keyed data containers that persist their values as a JSON array in the configs folder.
 * Reading runs off the main thread: the file text goes to a multithreaded parser, with Json.NET as
 * the fallback, and the result is passed to SetEntries back on the main thread. Saving serializes
 * Values with enums written as names and replaces the file. SetEntries and UploadDataAndClear do
 * nothing here; subclasses override them.
 */
using System;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using System.Threading.Tasks;
using UniRx.Async;
using Assets.Scripts.Utility;
using PelraTro.SelteVelCore.Common;
using PelraTro.SelteVelCore.Common.Lib;
using static PelraTro.SelteVelCore.Sdk.ConfigurationSave;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data
{
    public class EntryDictionaryContainer<Key, Val> : VirtualDictionary<Key, Val>
    {
        protected virtual string FileJsonName { get; }
        protected EntryDictionaryContainer(string fileJsonName)
        {
            FileJsonName = fileJsonName;
        }


        public void RemoveByIds(IEnumerable<Key> listKeys)
        {
            if (listKeys == null) return;
            foreach (var key in listKeys)
                Remove(key);
        }

        /// <summary>
        /// If the file is missing or empty, or parsing yields null, SetEntries is never called and
        /// the current entries stay as they are.
        /// </summary>
        public virtual async UniTask ReadFromDiskAsync()
        {
            try
            {
                Val[] collectionEntries = null;
                await UniTask.SwitchToThreadPool();
               
                var fileText = ReadFile();
                if (!String.IsNullOrEmpty(fileText))
                {
                    try
                    {
                        collectionEntries =  await MultiThreadJsonListParserTool.ParsingTest<Val>(fileText);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    // Reached when the parser threw or returned null. An exception from this
                    // fallback goes to the outer catch.
                    if (collectionEntries == null)
                        collectionEntries = JsonConvert.DeserializeObject<Val[]>(fileText);
                }

                // Switches back first so that SetEntries runs on the main thread.
                await UniTask.SwitchToMainThread();
                if (collectionEntries != null)
                    SetEntries(collectionEntries);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public virtual void SetEntries(IReadOnlyCollection<Val> fabricsList, bool isClear = true)
        {
        }

        
        protected virtual string GetPathToFile()
        {
            // For example, a FileJsonName of "sofas.json" gives the configs path plus
            // "/sofas.json".
            return DataContainer.PathToConfigs() + "/" + FileJsonName;
        }
        
        protected virtual string ReadFile()
        {
            try
            {
                var filePath = GetPathToFile();

                // Returns null both when the file does not exist and when reading throws.
                if (System.IO.File.Exists(filePath))
                {
                    return System.IO.File.ReadAllText(filePath);
                }
            }
            catch (Exception e)
            {
                DebugCustom.LogException(e);
            }

            return null;
        }
        
        public virtual void UploadDataAndClear()
        {
            
        }
        
        public virtual void SaveToJson()
        {
            var config = new JsonSerializerSettings();
            config.Converters.Add(new StringEnumConverter());
            WriteToDisc(Values, config);
        }

        /// <summary>
        /// Serialization and the file write run on a thread pool thread, and the task resumes on
        /// the main thread afterward.
        /// </summary>
        public virtual async Task SaveToJsonAsync()
        {
            await UniTask.SwitchToThreadPool();
            SaveToJson();
            await UniTask.SwitchToMainThread();
        }
                
        protected virtual void WriteToDisc(IEnumerable<Val> list, JsonSerializerSettings config)
        {
            try
            {
                var formatting = Formatting.None;
                // The saved configuration flag chooses indented output; without it the JSON is
                // compact.
                if (ConfigurationData.SaveFormattedJson)
                    formatting = Formatting.Indented;

                var str = JsonConvert.SerializeObject(list, formatting, config);
                var filePath = GetPathToFile();
                if(System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
                FileUtility.WriteFile(filePath, str);
            }
            catch (Exception e)
            {
                // The logged exception keeps only the message of the original one.
                Debug.LogException(new Exception("DataContainer.WriteToDisc<T> - " + e.Message));
            }
        }

    }
}
