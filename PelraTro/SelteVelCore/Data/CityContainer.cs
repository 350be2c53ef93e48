/*
 * Keeps a city list in two indexes, by id and by name, and moves it between memory and a JSON file
 * in the configs folder named at construction. ReadFromDiskAsync parses the file into SetEntries,
 * which rebuilds both indexes; SaveToJsonAsync writes the id index back out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Utility;
using PelraTro.SelteVelCore.Common.Lib;
using FileExtension.sdk.Tools;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;
using UniRx.Async;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data
{
    public class CityContainer {
        private string FileJsonName;

        public Dictionary<string, HashSet<CityDto>> DictCityByName { get; set; } = new Dictionary<string, HashSet<CityDto>>();
        public Dictionary<int, CityDto> DictCityById { get; set; } = new Dictionary<int, CityDto>();

        public CityContainer(string fileJsonName) {
            FileJsonName = fileJsonName;
        }

        public async UniTask ReadFromDiskAsync() {
            var pathToFile = GetPathToFile();
            // A missing file, or a parse error caught and logged below, leaves the indexes as they
            // were.
            if (System.IO.File.Exists(pathToFile))
            {
                var text = await FileUtility.ReadFileStringAsync(pathToFile);
                try {
                    var cityDto = await MultiThreadJsonListParserTool.ParsingTest<CityDto>(text);
                    SetEntries(cityDto);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        public async UniTask SaveToJsonAsync() {
            // Only the id index is written, so cities sharing an id are saved once.
            var json = JsonConvert.SerializeObject(DictCityById.Values, Formatting.Indented);
            await FileUtility.WriteFileAsync(GetPathToFile(), json, Encoding.UTF8);
        }

        public void SetEntries(IReadOnlyCollection<CityDto> collectionEntries)
        {
            if (collectionEntries == null)
            {
                Debug.LogError($"CityContainer.SetEntries collectionEntries == null");
                return;
            }

            // Clearing first makes this a replace, not a merge; a null list returns earlier and
            // keeps the old data.
            Clear();

            foreach (var cityDto in collectionEntries)
            {
                // A later city with the same id replaces the earlier one here, while cities
                // sharing a name are gathered in one set, for example two cities named alike with
                // ids 1 and 2.
                DictCityById[cityDto.Id] = cityDto;

                var hashSetCity = DictExtensions.GetValueOrDefault(DictCityByName, cityDto.Name);
                if (hashSetCity == null) {
                    hashSetCity = new HashSet<CityDto>();
                    DictCityByName[cityDto.Name] = hashSetCity;
                }

                hashSetCity.Add(cityDto);
            }
        }
        public void Clear() {
            DictCityByName.Clear();
            DictCityById.Clear();
        }

        /// <summary>
        /// Virtual so subclasses can place the file elsewhere.
        /// </summary>
        protected virtual string GetPathToFile() {
            return DataContainer.PathToConfigs() + "/" + FileJsonName;
        }
    }
}
