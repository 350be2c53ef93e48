/*
 * Keeps a local index of the GIF animations stored on the server, plus a byte cache of each file.
 * LoadListFilesAsync first reads the saved index from a JSON file, then asks the server for the
 * "gifs" folder listing; on success it keeps one entry per base name, the most recently modified,
 * and writes the index back. LoadData then finds an entry by base name and returns the file bytes,
 * from the local cache when a file for that modification time exists, otherwise from a download
 * that is then stored. With an empty index or no matching entry, LoadData returns null.
 */
using Assets.Scripts.Utility;
using PelraTro.ApiMonitor;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Api2;
using static PelraTro.SelteVelCore.Sdk.ConfigurationSave;
using UniRx.Async;
using FileExtension;
using FileExtension.sdk.Tools;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Common.GifAnimation
{
    /// <summary>
    ///     Класс для сохранения json файла анимации локально
    /// </summary>
    public class GifAnimationDataContainer
    {
        private string FileJsonName = "gifFiles.json";
        private string PathNameFolder = "gifImages";
        private string UrlToGif = "/disk/";

        private string FolderNameToServer = "gifs";

        /// <summary>
        /// LoadListFilesAsync keys this by base name and ReadDictonaryInfoFromDiskAsync by full
        /// name; LoadData only reads the values, so either key form works.
        /// </summary>
        private Dictionary<string, ApiDownloadFileInfo> _dictionaryDataFiles = new Dictionary<string, ApiDownloadFileInfo>();

        /// <summary>
        ///     Загрузить json и сохранить список файлов gif анимаций
        /// </summary>
        public async UniTask LoadListFilesAsync()
        {
            // The saved index is read first so that, if the server request fails, the last known
            // list stays available to LoadData.
            await ReadDictonaryInfoFromDiskAsync();

            PathParam path = new PathParam(FolderNameToServer);
            var result = await NetworkSenderV2.SendAsync(ClientApiV2.Get.disk, urlParam: path);
            if (!result.HasError)
            {
                // Cleared only on success, replacing the entries read from disk with the server's
                // current listing.
                _dictionaryDataFiles.Clear();
                var itemDtos = FindOnlyLastModifiedDiskItems(result.data.Embedded.Items);
                foreach (var dto in itemDtos)
                {
                    var nameWithoutNumber = GetNameWithoutNumber(dto.Name);
                    _dictionaryDataFiles[nameWithoutNumber] = new ApiDownloadFileInfo()
                    {
                        created = dto.Created,
                        modified = dto.Modified,
                        name = dto.Name,
                        path = dto.Path,
                    };
                }

                await SaveDataToDisk();
            }
        }

        /// <summary>
        ///     получить имя файла без цифр которые были добавлены к имени файла, в конце файла
        /// </summary>
        /// <param name="nameNumber"></param>
        /// <returns></returns>
        private string GetNameWithoutNumber(string nameNumber)
        {
            // Starts as the input so that, if stripping throws, the exception is logged and the
            // unchanged name is returned.
            string nameWithoutNumber = nameNumber;
            try
            {
                nameWithoutNumber = Path.GetFileNameWithoutExtension(nameNumber);
                if (nameWithoutNumber != null)
                {
                    // Cuts at the first underscore: "name_12.gif" gives "name" and "a_b_3.gif"
                    // gives "a"; ".gif" is then appended whatever the original extension was.
                    int id = nameWithoutNumber.IndexOf("_", StringComparison.Ordinal);
                    if (id != -1)
                    {
                        nameWithoutNumber = nameWithoutNumber.Substring(0, id);
                    }
                }

                nameWithoutNumber += ".gif";
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(new Exception("GifAnimationDataContainer.GetNameWithoutNumber - " + e));
            }

            return nameWithoutNumber;
        }

        private IEnumerable<DiskItemDto> FindOnlyLastModifiedDiskItems(IEnumerable<DiskItemDto> listFiles)
        {
            var itemByName = new Dictionary<string, DiskItemDto>();

            foreach (var diskItemDto in listFiles)
            {
                try
                {
                    var nameWithoutNumber = GetNameWithoutNumber(diskItemDto.Name);
                    var value = DictExtensions.GetValueOrDefault(itemByName, nameWithoutNumber);
                    if (value != null)
                    {
                        // With >=, an equal date lets the later item in the listing replace the
                        // earlier one.
                        if (diskItemDto.Modified >= value.Modified)
                        {
                            itemByName[nameWithoutNumber] = diskItemDto;
                        }
                    }
                    else
                    {
                        itemByName[nameWithoutNumber] = diskItemDto;
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(new Exception("GifAnimationDataContainer.FindOnlyLastModifiedDiskItems - " + e));
                }
            }

            return itemByName.Values;
        }

        /// <summary>
        ///     Загрузить все изображения анимации и сохранить их на диск
        /// </summary>
        public void LoadAllImageToDisc()
        {
        }

        private async UniTask SaveDataToDisk()
        {
            try
            {
                string fileName = GetPathToFile();

                await UniTask.SwitchToTaskPool();

                // Only the values are saved; keys are rebuilt from each entry's name when the file
                // is read back.
                var json = JsonConvert.SerializeObject(_dictionaryDataFiles.Values.ToList());
                if (ConfigurationData.SaveFormattedJson)
                {
                    json = json.FormatJson();
                }

                File.WriteAllText(fileName, json);
                await UniTask.SwitchToMainThread();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }

        public async UniTask ReadDictonaryInfoFromDiskAsync()
        {
            string fileName = GetPathToFile();
            await UniTask.SwitchToTaskPool();

            // Without a file, the index is left as it is.
            if (File.Exists(fileName))
            {
                var dataLoaded = await FileUtility.ReadFileStringAsync(fileName);
                List<ApiDownloadFileInfo> files = JsonConvert.DeserializeObject<List<ApiDownloadFileInfo>>(dataLoaded);
                // ToDictionary throws when two entries share a name, and nothing here catches it.
                _dictionaryDataFiles = files.ToDictionary(info => info.name, info => info);
            }

            await UniTask.SwitchToMainThread();
        }

        /// <summary>
        /// Virtual so a subclass can place the index file elsewhere.
        /// </summary>
        protected virtual string GetPathToFile()
        {
            return DataContainer.PathToConfigs() + "/" + FileJsonName;
        }

        public async UniTask<byte[]> LoadData(string name)
        {
            byte[] result = null;
            string nameWithExtension = $"{name}.gif";

            ApiDownloadFileInfo fileInfo = null;
            // The loop does not stop at a match, so among several entries with the same
            // case-insensitive base name the last one enumerated is used.
            foreach (var value in _dictionaryDataFiles.Values)
            {
                if (GetNameWithoutNumber(value.name).Equals(nameWithExtension, StringComparison.OrdinalIgnoreCase))
                {
                    fileInfo = value;
                }
            }

            if (fileInfo != null)
            {
                // The modification time, as a FILETIME number, prefixes the cached file name, so a
                // file changed on the server gets a new cache name and is downloaded again instead
                // of reusing older bytes.
                var fileTimeUtc = fileInfo.modified.ToDateTime().ToFileTimeUtc();
                string fileNameWithDate = $"{fileTimeUtc}_{nameWithExtension}";
                string pathFile = Path.Combine(DataContainer.PathToSaveFolder(), PathNameFolder, fileNameWithDate);
                if (File.Exists(pathFile))
                {
                    result = await FileUtility.ReadFileBytesAsync(pathFile);
                }
                else
                {
                    var url = NetworkValues.ContentUrl + UrlToGif + fileInfo.path;
                    using (var request = UnityEngine.Networking.UnityWebRequest.Get(url))
                    {
                        await request.SendWebRequest();
                        // On an HTTP or network error nothing is written and null is returned.
                        if (!request.isHttpError && !request.isNetworkError)
                        {
                            result = request.downloadHandler.data;
                            await FileUtility.WriteFileAsync(pathFile, result, true);
                        }
                    }
                }
            }

            return result;
        }
    }
}
