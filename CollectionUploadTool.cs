/*
 * Reads a semicolon-separated CSV of collections, fabrics and manufacturers and pushes it to the
 * product server. Manufacturers go first. Then each collection either updates the server product
 * with the same OfferId or is created as a new product. Texture sets are built from image files
 * read through the configured FileToolHandler and uploaded as product attachments.
 * UploadCollection stores the Config in _config, and every other method reads it, above all the
 * stopUploading flag. StopUpload and failed server lookups set that flag, and the loops poll it
 * between steps. Server errors are reported through ShowError, and many are thrown as exceptions
 * that callers log before moving to the next item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.IO;
using Ru.Seltevel.Data.V2;
using PelraTro.SelteVelCore.API;
using static PelraTro.SelteVelCore.API.Converter;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using CsvParsing;
using Assets.Scripts.Utility;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using FileExtension.sdk.Tools;
using SDK.Tools.Extensions;

using UniRx.Async;
using UnityEngine.Networking;


public class CollectionUploadTool
{
    /// <summary>
    /// Options and callbacks for one run. The tool keeps a reference to this object rather than a
    /// copy, so StopUpload writes stopUploading on the caller's instance and the caller can also
    /// set it directly.
    /// </summary>
    public class Config
    {
        public System.Action<string> OnWorkLog;
        public System.Action<string> OnWorkWarning;
        public string selectedFilePath;
        public string selectedFolderPath;
        /// <summary>
        /// Cooperative cancel flag, checked between network and texture steps. This class only ever
        /// sets it to true, so a reused Config has to be reset by the caller.
        /// </summary>
        public bool stopUploading;
        /// <summary>
        /// When set, collections and fabrics that already exist on the server are rewritten from
        /// the CSV data. When clear, only fabrics missing on the server are created and linked.
        /// </summary>
        public bool isForceUpdate;
        public bool isWriteLogToDisk = true;

        /// <summary>
        /// Source of image files. UploadCollection sets its root to selectedFolderPath, and the
        /// relative paths "collections" and "rapports/..." used by the texture methods are resolved
        /// against that root.
        /// </summary>
        public FileToolHandler FileToolHandler = new LocalDiskFileToolHandler();
    }
        
    /// <summary>
    /// Result of the most recent parse, replaced on each UploadCollection call.
    /// </summary>
    public CSVResultData CsvData { get; private set; }

    private Config _config;
    
    /// <summary>
    /// Stays null when isWriteLogToDisk is false, so Log and LogWarning skip the file through the
    /// null-conditional call.
    /// </summary>
    private LogToFile _logToFile;


    /// <summary>
    /// Order of a run: set the file root, open the log file, parse the CSV, report parse errors,
    /// upload manufacturers, then collections. Any exception reaching the outer catch is logged as
    /// a warning, and the finishing line at the end is still written. The early return on
    /// stopUploading skips that finishing line.
    /// </summary>
    public async UniTask UploadCollection(Config config)
    {
        try
        {
            _config = config;
            // Must happen before any file lookup, since the texture methods pass only relative
            // folder names to the handler.
            _config.FileToolHandler.SetRootDirectory(config.selectedFolderPath);
            if (_config.isWriteLogToDisk)
            {
                var now = DateTime.Now;
                // The name is the local time formatted as day-month-year then
                // hours-minutes-seconds with dashes, so it contains no colons and is a valid file
                // name. The log sits under Unity's default cache folder in an "exportLog"
                // subfolder.
                var path = Path.Combine(Caching.defaultCache.path, "exportLog", $"{now:d-M-yyyy HH-mm-ss}" + ".log");
                _logToFile = new LogToFile(path);

                Log("Файл лога -> " + path);
                Log(" ");
            }

            if (_config.isForceUpdate)
            {
                Log("Включено принудительное обновление коллекций");
            }
            
            Log("Чтение файл " + config?.selectedFilePath);
            // A read or parse failure is rethrown with only the original message. The outer catch
            // logs it as a warning, and the run ends without contacting the server.
            try
            {
                var read = Assets.Scripts.Utility.FileUtility.ReadFile(config.selectedFilePath, Encoding.UTF8);
                var csvLines = new CsvParsing.ParserHandler().Parsing(read);
                CsvData = CSVParserNew.ParseAsNomenclature(csvLines);
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка чтения файла " + e.Message);
            }

            // errorLines is read from the parser type itself after ParseAsNomenclature has run.
            // Bad lines are only reported here and do not stop the upload of the rows that parsed.
            if (CSVParserNew.errorLines.Any())
            {
                LogWarning("Ошибки обработки CSV файла:");
                foreach (var error in CSVParserNew.errorLines)
                {
                   LogWarning($"    На строке {error.lineFabric}: {error.error}");
                }
            }
            
            Log($"В файле {CsvData?.Collections?.Count} коллекций и {CsvData?.Fabrics?.Count} тканей");

            // Runs before any collection is touched. Its own failures are logged and never stop
            // the run.
            await UploadFabricsManufacturersToServer(CsvData);
            
            // The flag can have been set by the caller during the manufacturer step. Returning
            // here leaves the collection step unstarted.
            if (_config.stopUploading)
            {
                return;
            }
            Log("Старт загрузки коллекций и тканей");
            await UpdateCollectionsToServer(CsvData);

            // Reads config, which is the same object as _config, so a stop set by StopUpload or a
            // failed lookup is seen here as well.
            if (config.stopUploading)
            {
                LogWarning("Загрузка прервана пользователем");
            }
        }
        catch (Exception e)
        {
            LogWarning(e.Message ?? "");
        }
        Log("Загрузки коллекций и тканей завершена");
    }

    /// <summary>
    /// Both sinks are optional. Before the first UploadCollection call _config is null, so calling
    /// this does nothing.
    /// </summary>
    private void Log(string message)
    {
        _config?.OnWorkLog?.Invoke(message);
        _logToFile?.AddNormalLine(message);
    }
    
    private void LogWarning(string message)
    {
        _config?.OnWorkWarning?.Invoke(message);
        _logToFile?.AddWarningLine(message);
    }
    
    /// <summary>
    /// Rejoins physical lines into logical rows. A line with fewer ';' separators than the first
    /// line is treated as a continuation and appended to the row before it, without any newline.
    /// For example, with header "a;b;c" (two separators), the lines "1;2;x" and "y" become the
    /// single row "1;2;xy". Content without any '\n' makes IndexOf return -1, and Substring then
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    private string[] ParsingCsvFileLines(string content)
    {
        var firstLine = content.Substring(0, content.IndexOf("\n"));
        var headerColumnsCount = CountChars(firstLine, ';');
        
        var rowsInCsv = content.Split('\n');
        
        var parsedRows = new List<string>();
        StringBuilder builder = null;
        foreach (var row in rowsInCsv)
        {
            // The header line itself goes through this loop as the first row, because builder is
            // still null at that point.
            var columnCountInRow = CountChars(row, ';');
            if (columnCountInRow < headerColumnsCount && builder != null)
            {
                builder.Append(row);
                continue;
            }
            
            if (builder != null)
            {
                parsedRows.Add(builder.ToString());
            }
            builder = new StringBuilder(row);
        }
        
        // Flushes the last row, which the loop only adds when a later full row starts.
        if (builder != null)
        {
            parsedRows.Add(builder.ToString());
        }
        return parsedRows.ToArray();
    }
    
    private int CountChars(string line, char ch)
    {
        var count = 0;
        foreach (var c in line)
        {
            if (c == ch)
            {
                count++;
            }
        }

        return count;
    }
    
    /// <summary>
    /// Makes one server lookup for all collection OfferIds, then handles the collections one at a
    /// time, updating matches and creating the rest. An exception ends the loop and is written only
    /// to the Unity console, not to the run log.
    /// </summary>
    private async UniTask UpdateCollectionsToServer(CSVResultData csvData)
    {
        try
        {
           var collectionsInCsv = csvData.Collections.Values.ToArray();
          
           var offersCollectionIdsInCsv = csvData.Collections.Keys.ToArray();

           Log("Запрос существующих коллекций на сервере...");
           // Returns null when the lookup failed. In that case GetProductByOfferIdFromServer has
           // already set stopUploading, so the check below returns.
           var productFromServer = await GetProductByOfferIdFromServer(offersCollectionIdsInCsv);
           
           if (_config.stopUploading)
           {
               return;
           }
           
           LogNeedCreateOrUpdateCollections(collectionsInCsv, productFromServer);
           
           // Проходимся по всем коллекциям и загружаем/обновляем коллекцию
           for (int i = 0; i < collectionsInCsv.Length; i++)
           {
               if (_config.stopUploading)
               {
                   break;
               }
               var collectionCsv = collectionsInCsv[i];
               
               // A null or empty server result means every CSV collection is created. Matching is
               // a linear scan by OfferId, so if the server returns several products with the same
               // OfferId, UpdateCollectionToServer runs once for each of them.
               if(productFromServer != null && productFromServer.Values.Count > 0)
               {
                   var isNeedUpdate = false;
                       
                   foreach (var collectionProductFromServer in productFromServer.Values)
                   {
                       if (collectionProductFromServer.OfferId == collectionCsv.OfferId)
                       {
                           isNeedUpdate = true;
                           
                           await UpdateCollectionToServer(collectionProductFromServer, collectionCsv, csvData);
                       }
                   }
                   
                   if (!isNeedUpdate)
                   {
                       await CreateNewCollectionToServer(collectionCsv, csvData);
                   }
               }
               else 
               {
                   await CreateNewCollectionToServer(collectionCsv, csvData);
               }
               
               // Releases the collection's textures and lets Unity drop unreferenced assets before
               // the next collection is processed.
               collectionCsv?.Unload();
               
               await Resources.UnloadUnusedAssets();
           }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
   }
    
    /// <summary>
    /// Counts with the same OfferId matching as the upload loop and logs the result. Example: 3 CSV
    /// collections, 1 already on the server, gives create 2 and update 1. Without force update only
    /// the create count is printed, although matched collections still go through
    /// UpdateCollectionToServer, which can add missing fabrics.
    /// </summary>
    private void LogNeedCreateOrUpdateCollections(CollectionEntry[] collectionsInCsv, ProductDtoList productFromServer)
    {
        var productUpdateCount = 0;
        var productCreateCount = 0;
        for (int i = 0; i < collectionsInCsv.Length; i++)
        {
            var collectionCsv = collectionsInCsv[i];
            if(productFromServer != null && productFromServer.Values.Count > 0)
            {
                bool needUpdate = false;
                foreach (var collectionProductFromServer in productFromServer.Values)
                {
                    if (collectionProductFromServer.OfferId == collectionCsv.OfferId)
                    {
                        needUpdate = true;
                        productUpdateCount++;
                    }
                }
                if (!needUpdate)
                {
                    productCreateCount++;
                }
            }
            else 
            {
                productCreateCount++;
            }
        }
        if(_config.isForceUpdate)
        {
            Log($"Нужно создать {productCreateCount} и обновить {productUpdateCount} коллекций");    
        }
        else
        {
            Log($"Нужно создать {productCreateCount} коллекций");    
        }
    }
    
    /// <summary>
    /// Загрузка/обновления коллекции на сервере
    /// </summary>
    /// <param name="collectionProductFromServer">Коллекций с сервера</param>
    /// <param name="collectionCsv">Коллекций из файла</param>
    private async UniTask UpdateCollectionToServer(ProductDto collectionProductFromServer, CollectionEntry collectionCsv, CSVResultData csvData)
    {
        // Any exception in this method is written to the Unity console and ends handling of this
        // collection only. The loop in UpdateCollectionsToServer then continues with the next one.
        try
        {
            // Converts the server product to a legacy entry so that its fabricIds, name, OfferId
            // and productId can be used.
            CollectionEntry collectionFromServer = (CollectionEntry) ToLegacyConverter.ConvertProductToEntry(collectionProductFromServer);
            
            var fabricsOfferIdsInCollectionFromServer = collectionFromServer.fabricIds;
            Log($"Запрос существующих тканей на сервере для {collectionFromServer.name}");
            // If this lookup fails it returns null, the next line throws, and the catch below ends
            // handling of this collection.
            var productsFabricFromServer = await GetProductByOfferIdFromServer(fabricsOfferIdsInCollectionFromServer);
        
            // Narrows the collection's fabric ids to those that really exist as server products.
            fabricsOfferIdsInCollectionFromServer = productsFabricFromServer.Values.Select(x => x.OfferId).ToArray();
        
            // Отфильтровываем ткани, которые на сервере нет, нужно создать сделать это ниже
            var needUpdateFabrics = new List<string>();
            // Union of the CSV fabrics and the existing server fabrics. It becomes the
            // collection's fabricIds, so a fabric linked only on the server stays linked. Example:
            // CSV {A,B} and server {B,C} give {A,B,C}.
            var allOffers = new HashSet<string>(collectionCsv.fabricIds);
            foreach (var offerIdOnServer in fabricsOfferIdsInCollectionFromServer)
            {
                allOffers.Add(offerIdOnServer);
            }
            
            // Отфильтровываем ткани, которые на сервере есть, чтобы обновить их
            if (_config.isForceUpdate)
            {
                needUpdateFabrics.AddRange(collectionCsv.fabricIds);
            }
            else
            {
                foreach (var csvFabricId in collectionCsv.fabricIds)
                {
                    var isFabricAbsentInServer = fabricsOfferIdsInCollectionFromServer.All(x => x != csvFabricId);
                    if (isFabricAbsentInServer)
                    {
                        needUpdateFabrics.Add(csvFabricId);
                    }
                }
            }
 
            // With no fabric work the collection product is not re-sent at all. Under force update
            // this happens only when the CSV lists no fabrics for the collection.
            if (!needUpdateFabrics.Any())
            {
                return;
            }

            // Without force update the PUT below sends the server's own version, changed only by
            // the merged fabricIds.
            var collection = collectionFromServer;
            // Fabrics are created or updated before the collection's PUT.
            await UpdateOrCreateFabricsList(collectionCsv, csvData, needUpdateFabrics);
            
            // Обновляем данные коллекции
            if (_config.isForceUpdate)
            {
                // The CSV entry replaces the collection data but keeps the server's OfferId and
                // productId, so the PUT targets the existing product.
                collection = collectionCsv;
                collection.OfferId = collectionFromServer.OfferId;
                collection.productId = collectionFromServer.productId;
            
                // Обновляем заного текстуры, всегда исходя из той что указал пользователь
                try
                {
                    Log($"    Создание текстур коллекции {collection?.name}");
                    // Failures in building the textures, and upload failures rethrown below, are
                    // caught by the outer catch of this block and only logged. The collection PUT
                    // still goes ahead.
                    await CreateTextureStorageToCollection(collection);

                    foreach (var textureStorage in collection.texturesStorage.Values)
                    {
                        if (_config.stopUploading)
                        {
                            collection?.UnloadUnsafe();
                            return;
                        }

                        try
                        {
                            Log($"    Загрузка текстур на сервер {collection?.name}");
                            await UploadImageToServerAsync(textureStorage, collection.productId);
                        }
                        catch (Exception uploadException)
                        {
                            LogWarning($"    {uploadException.Message}");
                            collection?.UnloadUnsafe();
                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log($"    {e.Message}");
                }
            }

            // Applied to whichever entry will be sent, whether the server copy or the CSV copy.
            collection.fabricIds = allOffers.ToArray();
            
            if (_config.stopUploading)
            {
                collection?.UnloadUnsafe();
                return;
            }
            
            Log($"    Обновление коллекции {collection?.name} на сервере");
            var newCollectionProduct = ToLegacyConverter.ConvertEntryToProduct(collection);
             
            // A server error here is logged and printed but not thrown, so the collection is still
            // unloaded below.
            var responseUpdateCollection = await NetworkSenderV2.SendAsync(
                ClientApiV2.Put.product_update,
                newCollectionProduct);
            
            if (responseUpdateCollection.HasError)
            {
                LogWarning($"    Ошибка загрузки коллекции {collection?.name} -> {responseUpdateCollection?.ErrorFromServer?.message}");
                ShowError(responseUpdateCollection);
            }
            else
            {
                Log($"    Обновление коллекции {collection?.name} прошло успешно");
            }

            collection?.UnloadUnsafe();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Processes the given fabric ids one by one: builds textures, then creates the fabric or
    /// replaces it on the server. Each fabric's failure is logged and the loop moves on. Returns
    /// true only when stopped partway; callers use that to stop. The caller's list is modified in
    /// place.
    /// </summary>
    private async UniTask<bool> UpdateOrCreateFabricsList(CollectionEntry collectionCsv, CSVResultData csvData, List<string> needUpdateFabrics)
    {
        Log("Запуск обновления коллекции " + collectionCsv?.name + " ...");
        // If this lookup returns null, the Values access below throws out to the caller.
        var fabricsFromServer = await GetProductByOfferIdFromServer(needUpdateFabrics);

        // Without force update, fabrics already on the server are dropped, so only missing ones
        // get created. With force update they stay in the list and take the update branch below.
        if (!_config.isForceUpdate && fabricsFromServer.Values != null)
        {
            foreach (var fabricFromServer in fabricsFromServer.Values)
            {
                needUpdateFabrics.Remove(fabricFromServer.OfferId);
            }
        }

        for (int i = 0; i < needUpdateFabrics.Count; i++)
        {
            var fabricOfferId = needUpdateFabrics[i];
            // An id with no CSV fabric gives null. The fabric is then logged with an empty name
            // and skipped, apart from the cleanup below.
            var fabric = DictExtensions.GetValueOrDefault(csvData.Fabrics, fabricOfferId);
            Log("    Обновление ткани " + fabric?.name + " ...");

            if (fabric != null)
            {
                try
                {
                    var isTexturesFailed = false;
                    Log("      Создание текстур " + fabric?.name);
                    try
                    {
                        // A texture failure does not stop the fabric; it is sent with whatever
                        // textures were built before the failure.
                        await CreateTexturesFabric(fabric, collectionCsv, csvData);
                    }
                    catch (Exception texturesException)
                    {
                        LogWarning("    " + texturesException.Message);
                        isTexturesFailed = true;
                    }

                    if (_config.stopUploading)
                    {
                        fabric?.UnloadUnsafe();
                        return true;
                    }

                    if (isTexturesFailed)
                    {
                        Log("      Создание ткани без текстур " + fabric?.name);
                    }
                    else
                    {
                        Log("      Загрузка текстур на сервер " + fabric?.name);
                    }

                    // Decides between create and update by looking for this OfferId among the
                    // products found by the lookup above.
                    var fabricFromServer = fabricsFromServer.Values.FirstOrDefault(x => x.OfferId == fabricOfferId);
                    if (fabricFromServer == null)
                    {
                        await CreateFabricToServer(fabric, collectionCsv, csvData);
                    }
                    else
                    {
                        // Deletes every attachment the server listed before uploading the new
                        // images.
                        await DeleteAttachedImages(fabricFromServer.ProductId, fabricFromServer.Attachments);
                        await UpdateFabricToServer(fabric, fabricFromServer.ProductId);
                    }
                }
                catch (Exception e)
                {
                    LogWarning("    " + e.Message);
                }
            }

            fabric?.UnloadUnsafe();

            // Frees unused assets after each fabric, because every fabric loads several textures
            // into memory.
            await Resources.UnloadUnusedAssets();
        }

        return false;
    }

    /// <summary>
    /// Creates the product, uploads the cover textures under the new id, then PUTs the entry again.
    /// By then each upload has set its texture's Url, and productId is filled in. Fabrics are
    /// handled after that. An exception sends control to the catch, which deletes the product whose
    /// id is held in deleteProductId. A cover texture failure is only warned about, and the
    /// collection is created without textures.
    /// </summary>
    private async UniTask CreateNewCollectionToServer(CollectionEntry collectionInCsv, CSVResultData csvData)
    {
        int? deleteProductId = null;
        try
        {
            Log("Запуск создания коллекции " + collectionInCsv?.name + " ...");
            try
            {
                Log("    Создание текстур коллекции " + collectionInCsv?.name);
                await CreateTextureStorageToCollection(collectionInCsv);
            }
            catch (Exception texturesException)
            {
                LogWarning("    " + texturesException.Message);
            }

            Log("    Создание коллекции на сервере " + collectionInCsv?.name);
            var collectionProduct = ToLegacyConverter.ConvertEntryToProduct(collectionInCsv);
            var createCollectionResponse = await NetworkSenderV2.SendAsync(ClientApiV2.Post.create, collectionProduct);

            if (createCollectionResponse.HasError)
            {
                ShowError(createCollectionResponse);
                LogWarning("    Ошибка создания коллекции на сервере " + collectionInCsv?.name);
                // Takes the id from the error reply's data, if any. When there is none, the
                // removal below does nothing.
                deleteProductId = createCollectionResponse?.data?.ProductId;
                // This message-less exception only routes control to the cleanup catch; the
                // details were logged just above.
                throw new Exception();
            }

            var newProductId = createCollectionResponse.data.ProductId;

            foreach (var textureStorage in collectionInCsv.texturesStorage.Values)
            {
                // Stopping here returns without deleting the new product and without the Unload at
                // the end of the method.
                if (_config.stopUploading)
                {
                    return;
                }

                try
                {
                    Log("    Загрузка текстур на сервер " + collectionInCsv?.name);
                    await UploadImageToServerAsync(textureStorage, newProductId);
                }
                catch (Exception uploadException)
                {
                    LogWarning("    " + uploadException.Message);
                    // A failed texture upload rolls back the whole collection by deleting the
                    // product that was just created.
                    deleteProductId = newProductId;
                    throw;
                }
            }

            if (_config.stopUploading)
            {
                return;
            }

            Log("    Обновление коллекции " + collectionInCsv?.name + " на сервере");
            // Must be set before converting again so that the PUT targets the product created
            // above.
            collectionInCsv.productId = newProductId;
            collectionProduct = ToLegacyConverter.ConvertEntryToProduct(collectionInCsv);
            var updateCollectionResponse = await NetworkSenderV2.SendAsync(ClientApiV2.Put.product_update, collectionProduct);

            if (updateCollectionResponse.HasError)
            {
                ShowError(updateCollectionResponse);
                LogWarning("    Ошибка обновления коллекции " + collectionInCsv?.name + " на сервере -> " + updateCollectionResponse?.ErrorFromServer?.message);
                deleteProductId = collectionProduct?.ProductId;
                throw new Exception();
            }

            if (_config.stopUploading)
            {
                return;
            }

            // Starts from all CSV fabrics. Without force update, those already on the server are
            // removed, so existing fabrics are only linked, not rewritten.
            var needUpdateFabrics = new List<string>(collectionInCsv.fabricIds);
            if (!_config.isForceUpdate)
            {
                var fabricsFromServer = await GetProductByOfferIdFromServer(needUpdateFabrics);
                if (fabricsFromServer?.Values != null)
                {
                    foreach (var fabricFromServer in fabricsFromServer.Values)
                    {
                        needUpdateFabrics.Remove(fabricFromServer.OfferId);
                    }
                }
            }

            if (needUpdateFabrics.Any())
            {
                // True means the fabric loop was stopped, and the method returns without unloading
                // the collection.
                if (await UpdateOrCreateFabricsList(collectionInCsv, csvData, needUpdateFabrics))
                {
                    return;
                }
            }
        }
        catch (Exception)
        {
            LogWarning("    Удаление новой коллекции на сервере " + collectionInCsv?.name);
            // RemoveProductById returns at once when no id was recorded.
            await RemoveProductById(deleteProductId);
            LogWarning("    Прервана загрузка коллекции " + collectionInCsv?.name);
        }

        collectionInCsv?.Unload();
    }

    /// <summary>
    /// Prints the server's error field to the Unity console. Does nothing for a reply without an
    /// error.
    /// </summary>
    private void ShowError(ErrorNetworkReply errorReply)
    {
        if (errorReply.HasError)
        {
            Debug.LogError(errorReply.ErrorFromServer.error);
        }
    }

    /// <summary>
    /// Uploads each texture under the existing product id. A failed upload only goes to the Unity
    /// console, so the product can be updated with fewer images. A PUT error is thrown, and
    /// UpdateOrCreateFabricsList logs it as a warning. Returns true whenever it does not throw.
    /// </summary>
    private async UniTask<bool> UpdateFabricToServer(FabricEntry fabric, int productId)
    {
        if (fabric.texturesStorage.Values.Any())
        {
            foreach (var textureStorage in fabric.texturesStorage.Values)
            {
                try
                {
                    await UploadImageToServerAsync(textureStorage, productId);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        
        fabric.productId = productId;
        var newFabricData = ToLegacyConverter.ConvertEntryToProduct(fabric);
        var responseFabric = await
            NetworkSenderV2.SendAsync(ClientApiV2.Put.product_update, newFabricData);
        
        if (responseFabric.HasError)
        {
            ShowError(responseFabric);
            throw new Exception("    Ошибка обновления фабрики " + responseFabric?.ErrorFromServer?.message + " на сервер -> " + responseFabric?.ErrorFromServer?.message);
        }

        return true;
    }
    
    /// <summary>
    /// Sends one DELETE per attachment. A reply with an error is printed and the next attachment is
    /// tried. An exception, for example from a null attachment list, ends the loop and is only
    /// printed to the console.
    /// </summary>
    private async UniTask DeleteAttachedImages(int productId, IEnumerable<ProductAttachmentDto> attachments)
    {
        try
        {
            foreach (var attachment in attachments)
            {
                var productIdIdAttachmentIdParam = new
                    ProductIdIdAttachmentIdParam
                    {
                        productId = productId,
                        attachmentId = attachment.Id
                    };
                
                var deleteAttachedImageResponse = await NetworkSenderV2.SendAsync(
                    ClientApiV2.Delete.delete_attachment_file_product,
                    productIdIdAttachmentIdParam);

                if (deleteAttachedImageResponse.HasError)
                {
                    Debug.LogError(deleteAttachedImageResponse.ErrorFromServer.error);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    
    /// <summary>
    /// Works in two phases, like collection creation. First a POST creates the product and yields
    /// its id. Then every texture is uploaded under that id, filling each texture's Url, and the
    /// entry is sent again with a PUT. Any server or upload error is thrown to
    /// UpdateOrCreateFabricsList, which logs it as a warning.
    /// </summary>
    private async UniTask<bool> CreateFabricToServer(
        FabricEntry fabric,
        CollectionEntry collectionCsv,
        CSVResultData csvData
        )
    {
        var newFabricData = ToLegacyConverter.ConvertEntryToProduct(fabric);
        var createFabricResponse =
            await NetworkSenderV2.SendAsync(ClientApiV2.Post.create, newFabricData);
        
        if (createFabricResponse.HasError)
        {
            ShowError(createFabricResponse);
            throw new Exception("    Ошибка создания фабрики " + createFabricResponse?.ErrorFromServer?.message + " на сервере" 
                                      + " -> " + createFabricResponse?.ErrorFromServer?.message);
        }

        var newProductId = createFabricResponse.data.ProductId;

        if (fabric.texturesStorage != null && fabric.texturesStorage.Any())
        {
            // фаза 2: отправка и создание картинок на сервере
            foreach (var textureStorage in fabric.texturesStorage.Values)
            {
                await UploadImageToServerAsync(textureStorage, newProductId);
            }
        }
        
        fabric.productId = newProductId;
        newFabricData = ToLegacyConverter.ConvertEntryToProduct(fabric);
        var responseFabric =
            await NetworkSenderV2.SendAsync(
                ClientApiV2.Put.product_update, 
                newFabricData);

        if (responseFabric.HasError)
        {
            ShowError(responseFabric);
            throw new Exception("    Ошибка обновления фабрики " + responseFabric?.ErrorFromServer?.message + " на сервере" 
                                      + " -> " + responseFabric?.ErrorFromServer?.message);
        }

        return true;
    }
    
    /// <summary>
    /// Looks in rapports/&lt;type description&gt;/&lt;collection name&gt; for jpg or png files
    /// whose name, without extension, contains the fabric name in any case. Picks three source
    /// images, then derives the smaller qualities from them. Returns false when stopped, and true
    /// otherwise, even when no image was found.
    /// </summary>
    private async UniTask<bool> CreateTexturesFabric(
        FabricEntry fabric,
        CollectionEntry collectionCsv,
        CSVResultData csvData
    )
    {
        fabric.texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
                
        var tempPath = Path.Combine("rapports", fabric.type.ToDescription(), collectionCsv.name);
            
        FileToolHandler fileHandler = _config.FileToolHandler;
        var filesInRapportsFolder = await fileHandler.GetAllFilesNamesInDirectory(tempPath, new[] { ".jpg", ".png" });

        if (_config.stopUploading)
        {
            return false;
        }

        // The "(" and "glossiness" tests below run on the whole string the handler returns. Only
        // this fabric-name test strips it down to the file name.
        IEnumerable<string> fullPathImages = filesInRapportsFolder.Where(nameFile => Path.GetFileNameWithoutExtension(nameFile).Contains(fabric.name, StringComparison.OrdinalIgnoreCase));
            
            if (!fullPathImages.Any())
            {
                Debug.LogWarning("    Не найдены картинки для ткани " + fabric?.name);
            }
            
            // The first match containing "(" and not "glossiness" becomes FullSize. Example for
            // fabric "silk": "Silk (1).jpg" is FullSize, "Silk.png" is Art, and
            // "Silk_glossiness.jpg" is MetalMap. The exclusion here is case-sensitive, while the
            // MetalMap search further down ignores case.
            var firstTextureImage = fullPathImages.FirstOrDefault(t => t.Contains("(", StringComparison.OrdinalIgnoreCase) && t.Contains("glossiness") == false);
            if (!string.IsNullOrEmpty(firstTextureImage))
            {
                // Both path arguments end in fabric name plus quality, for example
                // "SilkFullSize.jpg". The first uses the type's description and is normalised to
                // forward slashes; the second uses the type's enum name. The texture is also
                // loaded into memory because the derived qualities are built from it.
                fabric.texturesStorage.Add(ImageQuality.FullSize, new TextureStorage(Assets.Scripts.Utility.FileUtility.PathCombine("/rapports/", fabric.type.ToDescription(), fabric.name + ImageQuality.FullSize + ".jpg").Replace("//", "/").Replace("\\", "/"), Assets.Scripts.Utility.FileUtility.PathCombine("/rapports/", fabric.type.ToString(), fabric.name + ImageQuality.FullSize + ".jpg"), ImageQuality.FullSize));
                var ts = fabric.texturesStorage[ImageQuality.FullSize];
            
                var data = await fileHandler.ReadFileBytes(firstTextureImage);
                ts.Data = data;
                ts.hash = Crypto.getMD5(ts.Data);
                fabric.texturesStorage[ImageQuality.FullSize].LoadTextureRAM(fabric.texturesStorage[ImageQuality.FullSize].Data);
            }
            else
            {
                Debug.LogWarning("    Не удалось найти картинку ткани " + fabric?.name);
            }

            if (_config.stopUploading)
            {
                return false;
            }
            
            var secondTextureImage = fullPathImages.FirstOrDefault(t => 
                t.Contains("(", StringComparison.OrdinalIgnoreCase) == false &&
                t.Contains("glossiness") == false);
            if (!string.IsNullOrEmpty(secondTextureImage))
            {
                fabric.texturesStorage.Add(ImageQuality.Art, new TextureStorage(Assets.Scripts.Utility.FileUtility.PathCombine("/rapports/", fabric.type.ToDescription(), fabric.name + ImageQuality.Art + ".jpg").Replace("//", "/").Replace("\\", "/"), Assets.Scripts.Utility.FileUtility.PathCombine("/rapports/", fabric.type.ToString(), fabric.name + ImageQuality.Art + ".jpg"), ImageQuality.Art));
                var ts = fabric.texturesStorage[ImageQuality.Art];
                
                var data = await fileHandler.ReadFileBytes(secondTextureImage);
            
                ts.Data = data;
                ts.hash = Crypto.getMD5(ts.Data);
                ts.LoadTextureRAM(ts.Data);
            }
            else if (fabric.texturesStorage.ContainsKey(ImageQuality.FullSize))
            {
                // Without a separate Art image, Art is generated from the FullSize texture and
                // re-encoded as JPG, so later qualities still have an Art source.
                fabric.texturesStorage.Add(ImageQuality.Art, new TextureStorage(Assets.Scripts.Utility.FileUtility.PathCombine("///rapports/", fabric.type.ToDescription(), fabric.name + ImageQuality.Art + ".jpg"), Assets.Scripts.Utility.FileUtility.PathCombine("///rapports/", fabric.type.ToString(), fabric.name + ImageQuality.Art + ".jpg"), ImageQuality.Art));
                var ts = fabric.texturesStorage[ImageQuality.Art];
                ts.GenerateFromTextureOverwrite(fabric.texturesStorage[ImageQuality.FullSize].Texture, false);
                ts.Data = fabric.texturesStorage[ImageQuality.Art].Texture.EncodeToJPG();
            
                ts.hash = Crypto.getMD5(ts.Data);
            }

            if (_config.stopUploading)
            {
                return false;
            }

            var glosTextureImage = fullPathImages.FirstOrDefault(t => t.Contains("glossiness", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(glosTextureImage))
            {
                // MetalMap keeps only its bytes and hash. No texture is loaded, because nothing is
                // derived from it.
                fabric.texturesStorage.Add(ImageQuality.MetalMap, new TextureStorage(Assets.Scripts.Utility.FileUtility.PathCombine("/rapports/", fabric.type.ToDescription(), fabric.name + ImageQuality.MetalMap + ".jpg").Replace("//", "/").Replace("\\", "/"), Assets.Scripts.Utility.FileUtility.PathCombine("/rapports/", fabric.type.ToString(), fabric.name + ImageQuality.MetalMap + ".jpg"), ImageQuality.MetalMap));
                var ts = fabric.texturesStorage[ImageQuality.MetalMap];
                
                var data = await fileHandler.ReadFileBytes(glosTextureImage);
                ts.Data = data;
                ts.hash = Crypto.getMD5(ts.Data);
            }

            // Дополнительные качества для удобства проверки на сервере? лень было расписывать в сервере
            if (fabric.texturesStorage.Empty()) return true;

            // Three independent chains: MidArt then LowArt from Art; HQ, MQ, LQ from FullSize; and
            // MipMap from FullSize. Each chain has its own try, so a missing source skips only
            // that chain. For example, with Art but no FullSize, the HQ chain and MipMap are
            // skipped with warnings while MidArt and LowArt are still made.
            var collection = collectionCsv;
            try
            {
                CreateTextureFabric(fabric, collection, ImageQuality.MidArt, ImageQuality.Art); 
                CreateTextureFabric(fabric, collection, ImageQuality.LowArt, ImageQuality.MidArt);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            
            try
            {
                CreateTextureFabric(fabric, collection, ImageQuality.HQ, ImageQuality.FullSize);
                CreateTextureFabric(fabric, collection, ImageQuality.MQ, ImageQuality.HQ);
                CreateTextureFabric(fabric, collection, ImageQuality.LQ, ImageQuality.MQ);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            
            try
            {
                CreateTextureFabric(fabric, collection, ImageQuality.MipMap, ImageQuality.FullSize);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }

            return true;
    }
    
    /// <summary>
    /// Adds a storage for the given quality, built from the source quality's texture. If a file
    /// exists on local disk at the path from GetTempPath, its bytes and MD5 replace the data.
    /// File.Exists resolves a relative path against the process working directory, not the
    /// FileToolHandler root. A missing source key, or a quality already in the dictionary, is
    /// rethrown naming both qualities. When stopped it returns without adding anything.
    /// </summary>
    private void CreateTextureFabric(FabricEntry fabric, CollectionEntry collection, ImageQuality quality, ImageQuality qualityCopyFrom)
    {
        if (_config.stopUploading)
        {
            return;
        }
        try
        {
            var tempPath = GetTempPath(fabric, collection, quality);
            fabric.texturesStorage.Add(quality, new TextureStorage(fabric.texturesStorage[qualityCopyFrom].Texture, tempPath, quality, false));
            var textureStorage = fabric.texturesStorage[quality];

            if (File.Exists(tempPath.Replace("/", "\\")))
            {
                textureStorage.Data = FileUtility.ReadFileBytes(tempPath);
                textureStorage.hash = Crypto.getMD5(textureStorage.Data);
            }
        }
        catch (Exception e)
        {
            throw new Exception("Качество текстур: создания -> " + quality + " , оригинал -> " + qualityCopyFrom + " , исключение -> " + e.Message);
        }
    }
    
    /// <summary>
    /// Does nothing for a null id. A delete error is only printed to the console.
    /// </summary>
    private async UniTask RemoveProductById(int? id)
    {
        if (id == null) return;

        var responseDeleteProduct =
            await NetworkSenderV2.SendAsync(
                ClientApiV2.Delete.delete_product, 
                new ProductIdInUrl(id.Value));

        if (responseDeleteProduct.HasError)
        {
            ShowError(responseDeleteProduct);
        }
    }

    /// <summary>
    /// Finds "&lt;name&gt;_cover" in the "collections" folder, comparing names case-insensitively;
    /// for collection "Spring", "spring_COVER.png" matches. Builds FullSize from the file bytes, MQ
    /// from the FullSize texture, and LQ from the MQ texture. Every failure is rethrown with a
    /// prefixed message, and a stop leaves the dictionary partly filled.
    /// </summary>
    private async UniTask CreateTextureStorageToCollection(CollectionEntry collection)
    {
        var collectionImageFullpath = "";
        FileToolHandler fileHandler = _config.FileToolHandler;
        try
        {
            collection.texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
                
            var filesInRapportsFolder = await fileHandler.GetAllFilesNamesInDirectory("collections", new[] { ".jpg", ".png" });
            var collectionImageName = collection.name.ToLower() + "_cover";
            
            var filesCollection = filesInRapportsFolder.Where(nameFile => Path.GetFileNameWithoutExtension(nameFile)?.ToLower() == collectionImageName?.ToLower());
            
            // This exception is caught by the catch just below and wrapped again, so its message
            // carries both prefixes.
            if(!filesCollection.Any())
            {
                throw new Exception("    Не найдены картинки для коллекции " + collection?.name);
            }
            
            collectionImageFullpath = filesCollection.FirstOrDefault();

        }
        catch (Exception e)
        {
            throw new Exception("    Ошибка в коде создания текстур коллекции " + collection?.name + " -> " + e.Message);
        }
        
        try
        {
            collection.texturesStorage.Add(ImageQuality.FullSize, new TextureStorage(Assets.Scripts.Utility.FileUtility.PathCombine("/collections/", collection.name + ImageQuality.FullSize + ".jpg").Replace("//", "/").Replace("\\", "/"), Assets.Scripts.Utility.FileUtility.PathCombine("/collections/", collection.name + ImageQuality.FullSize + ".jpg"), ImageQuality.FullSize));
            
            var fullSizeStorage = collection.texturesStorage[ImageQuality.FullSize];
            var dataCollectionFullSize = await fileHandler.ReadFileBytes(collectionImageFullpath);
            fullSizeStorage.Data = dataCollectionFullSize;
            fullSizeStorage.hash = Crypto.getMD5(collection.texturesStorage[ImageQuality.FullSize].Data);
            // Loaded into memory because the MQ step below is generated from this texture.
            fullSizeStorage.LoadTextureRAM(collection.texturesStorage[ImageQuality.FullSize].Data);
            
            if (_config.stopUploading)
            {
                return;
            }
            
            var mqStorage = new TextureStorage();
            mqStorage.Path =  $"collections/{collection.name}{ImageQuality.MQ}.jpg";
            
            // LoadingTextureAsync fills the storage's Data, which is why the hash is taken only
            // afterwards.
            await mqStorage.LoadingTextureAsync(ImageQuality.MQ, fullSizeStorage.Texture, false);
            
            collection.texturesStorage.Add(ImageQuality.MQ, mqStorage);
            mqStorage.hash = Crypto.getMD5(collection.texturesStorage[ImageQuality.MQ].Data);
            
            if (_config.stopUploading)
            {
                return;
            }
            
            var ldStorage = new TextureStorage();
            ldStorage.Path =  $"collections/{collection.name}{ImageQuality.LQ}.jpg";

            await ldStorage.LoadingTextureAsync(ImageQuality.LQ, collection.texturesStorage[ImageQuality.MQ].Texture, true);
            
            collection.texturesStorage.Add(ImageQuality.LQ, ldStorage);
            ldStorage.hash = Crypto.getMD5(collection.texturesStorage[ImageQuality.LQ].Data);
        }
        catch (Exception e)
        {
            throw new Exception("    Ошибка в коде коллекции " + collection?.name + " -> " + e.Message);
        }
    }
    
    /// <summary>
    /// Sends the stored bytes as the multipart field "file". The file name is the last segment of
    /// the storage Path, and the content type is always image/jpeg. On success the returned Url is
    /// stored on the texture, where the next entry-to-product conversion can pick it up. Errors are
    /// thrown to the caller.
    /// </summary>
    private async UniTask UploadImageToServerAsync(TextureStorage textureStorage, int productId)
    {
        var fileName = Path.GetFileName(textureStorage.Path);
        var formData = new IMultipartFormSection[]
        {
            new MultipartFormFileSection("file", textureStorage.Data, fileName, "image/jpeg")
        };

        var productIdInUrl = new
            ProductIdInUrl(productId);
        
        var uploadImageResponse = await NetworkSenderV2.SendAsyncMultipart(
            ClientApiV2.Post.products_upload_image,
            productIdInUrl,
            multipartFormSections: formData);
        
        if (uploadImageResponse.HasError)
        {
            ShowError(uploadImageResponse);
            throw new Exception($"    Ошибка загрузки картинки продукта {productId} на сервер -> {uploadImageResponse?.ErrorFromServer.message}");
        }
        
        textureStorage.Url = uploadImageResponse.data.Url;
    }
    
    /// <summary>
    /// Sends all ids in one GET. A server error or an exception also calls StopUpload, so a failed
    /// lookup ends the whole run at the next flag check. On a server error it still returns the
    /// reply's data; on an exception it returns null.
    /// </summary>
    private async UniTask<ProductDtoList> GetProductByOfferIdFromServer(IEnumerable<string> offerIdsCsv)
    {
        try
        {
            
            var idsParams = new
                IdsParams<string>
                {
                    ids = offerIdsCsv
                };
            
            var responseGetFabricByArtikul = await NetworkSenderV2.SendAsync(
                ClientApiV2.Get.products_by_offer_id,
                idsParams);

            if (responseGetFabricByArtikul.HasError)
            {
                ShowError(responseGetFabricByArtikul);
                StopUpload();
            }
            
            return responseGetFabricByArtikul.data;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            StopUpload();
        }

        return null;
    }
    
    /// <summary>
    /// Sends one PUT per manufacturer and logs each failed reply as a warning. An exception ends
    /// the remaining manufacturers and goes only to the Unity console. The count uses CsvData while
    /// the loop uses the parameter; UploadCollection passes the same object for both.
    /// </summary>
    private async UniTask UploadFabricsManufacturersToServer(CSVResultData csvResultData)
    {
        try
        {
            Log($"Обновление производителей {CsvData?.Manufacturers?.Count} всего");

            foreach (var manufacturersValue in csvResultData.Manufacturers.Values)
            {
                var manufacturerDto = new ManufacturerDto()
                {
                    Address = manufacturersValue.address,
                    Email = manufacturersValue.email,
                    Id = manufacturersValue.id,
                    Name = manufacturersValue.name
                };

                var defaultManufacturerResponse = await NetworkSenderV2.SendAsync(
                    ClientApiV2.Put.manufacturers,
                    manufacturerDto);

                if (defaultManufacturerResponse.HasError)
                {
                    LogWarning($"Ошибка обновления производителя {manufacturersValue?.name} server message: {defaultManufacturerResponse?.ErrorFromServer?.message}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Builds "rapports/&lt;type
    /// description&gt;/&lt;collection&gt;/&lt;fabric&gt;&lt;quality&gt;.jpg", using the collection
    /// name when the description is blank. Example: blank description, collection "Spring", fabric
    /// "Silk" and MQ give "rapports/Spring/Spring/SilkMQ.jpg". Path.Combine with one argument
    /// returns it unchanged.
    /// </summary>
    private static string GetTempPath(FabricEntry fabric, CollectionEntry collection, ImageQuality quality)
    {
        return Path.Combine(
            $"rapports/{(!string.IsNullOrWhiteSpace(fabric.type.ToDescription()) ? fabric.type.ToDescription() : collection?.name)}/{collection?.name}/{fabric.name}{quality}.jpg");
    }

    /// <summary>
    /// Only raises the flag. A request already in flight still completes, and work stops at the
    /// next check. Before UploadCollection has run there is no config, and the call does nothing.
    /// </summary>
    public void StopUpload()
    {
        if (_config != null)
        {
            _config.stopUploading = true;
        }
    }
}
