/*
 * Lets the user either upload the current sofa configuration to the server or save it as a local
 * variant copy. Both paths set the default wall color and hide the background image, then capture
 * a 420x240 JPEG into the local cache and attach it as the full-size texture with an MD5 hash.
 * They copy live material settings into the sofa parts, persist DataContainer.Sofas, restore the
 * saved wall color and close through Return. Entries with a superId, such as copies made by
 * ExportProjectAsync, are created as new server products on upload. Entries without one are
 * updated in place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.Utility;
using static PelraTro.SelteVelCore.API.Converter;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Sdk;
using PelraTro.UiWindows.ConfigViewSofa;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using PelraTro.SelteVelCore.API;
using System.Linq;
using System.IO;
using UniRx;
using UniRx.Async;
using PelraTro.SelteVelCore;

public class UIExportWindow : UIAbstractWindow
{

    [SerializeField]
    private Button _buttonExit;
    [SerializeField]
    private Button _buttonUploadToServer;
    [SerializeField]
    private Button _buttonSaveToVariant;
    [SerializeField]
    private GameObject _isContentLocalFabric;
    /// <summary>
    /// Set to true after every save, export or removal in this class and never reset here.
    /// </summary>
    public static bool IsNeedsToUpdateSofas;

    public override int displayOrderPriority => 340;

    /// <summary>
    /// The upload and save handlers disable all three buttons before starting, so a second click
    /// cannot start a parallel operation; only Return re-enables them.
    /// </summary>
    public override void Init(MenuManager manager)
    {
        base.Init(manager);
        _buttonExit.onClick.AddListener(Return);
        _buttonUploadToServer.onClick.AddListener(
            () =>
            {
                _buttonExit.interactable = false;
                _buttonSaveToVariant.interactable = false;
                _buttonUploadToServer.interactable = false;
                // The flag is read from the entry stored in DataContainer under the current sofa's
                // id. The task is not awaited; SaveProjectAsync catches and logs its own
                // exceptions.
                SaveProjectAsync(DataContainer.Sofas[Session.SessionInfo.CurrentSofa.id].showOnAds);
            });
        _buttonSaveToVariant.onClick.AddListener(async () =>
        {
            _buttonExit.interactable = false;
            _buttonSaveToVariant.interactable = false;
            _buttonUploadToServer.interactable = false;
            // On failure the original sofa object, which ExportProjectAsync hides before cloning,
            // is shown again, the wall color restored and the window closed.
            try
            {
                await ExportProjectAsync();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Session.SessionInfo.CurrentSofa.BundleObject.SetActive(true);
                ReturnWallColor();
                Return();
            }
        });
        UpdateButtonsUpdates();
    }

    /// <summary>
    /// Starts from everything disabled and hidden, then enables by permission. A sofa with local
    /// fabric keeps both buttons off and shows the notice instead. Upload needs both
    /// update_model_in_project and writeProduct. Saving a variant needs save_local_variants.
    /// </summary>
    private void UpdateButtonsUpdates()
    {
        _isContentLocalFabric.Hide();
        _buttonUploadToServer.interactable = false;
        _buttonSaveToVariant.interactable = false;

        var sofa = Session.SessionInfo.CurrentSofa;
        if (sofa.IsContentLocalFabric())
        {
            _buttonSaveToVariant.interactable = false;
            _buttonUploadToServer.interactable = false;
            _isContentLocalFabric.Show();
            return;
        }
        var userPermissions = Session.SessionInfo.UserData.PermissionsList;
        if (sofa is not null)
        {
            _buttonUploadToServer.interactable = userPermissions.CheckPermission(Session.PermissionsNames.update_model_in_project) && userPermissions.CheckPermission(Session.PermissionsNames.writeProduct);
            _buttonSaveToVariant.interactable = userPermissions.CheckPermission(Session.PermissionsNames.save_local_variants);
        }
    }

    /// <summary>
    /// Buttons are first forced on, then immediately recomputed from permissions, so after Return
    /// their state matches UpdateButtonsUpdates.
    /// </summary>
    private void Return()
    {
        _buttonExit.interactable = true;
        _buttonSaveToVariant.interactable = true;
        _buttonUploadToServer.interactable = true;
        Manager.HideWindow(UIWindow.exportWindow);
        UpdateButtonsUpdates();
    }

    /// <summary>
    /// While this window is open UISofaPainting.IsActive is false; HideWindow sets it back to true.
    /// </summary>
    public override void ShowWindow()
    {
        base.ShowWindow();
        UISofaPainting.IsActive = false;
        UpdateButtonsUpdates();

    }
    public override void HideWindow()
    {
        base.HideWindow();
        UISofaPainting.IsActive = true;

    }

    /// <summary>
    /// Returns false only when the entry has both a superId and a cloneVariantProductId and the
    /// lookup finds no product. A failed request also yields false. Every other case is true.
    /// </summary>
    async private UniTask<bool> CheckIsParentVariantIsInServer(SofaEntry sofaEntry)
    {
        if (sofaEntry.superId != null)
        {
            if (sofaEntry.cloneVariantProductId is { } parentId)
            {
                return await IsProductExistInServer(parentId);
            }
        }
        return true;
    }


    async private UniTask SaveProjectAsync(bool IsShownOnAds)
    {
        try
        {
            if (Session.SessionInfo.CurrentSofa is { } sofa)
            {
                //Ожидание загрузки для фикса бага с покраской стен
                var isParentVariantInSever = await CheckIsParentVariantIsInServer(sofa);
                // Stops before any scene or data change, so nothing needs restoring except closing
                // the window.
                if (!isParentVariantInSever)
                {
                    MenuManager.Instance
                        .ActionShowMessage("Ошибка: Не удалось найти на сервер продукт от которого наследуется эта модель.",
                            () => { },
                            () => { }, false, "Закрыть", "Нет");
                    Return();
                    return;
                }
                // Sets the wall color and hides the background, then yields one Update frame, so
                // the capture below happens at least one frame after the change.
                await SetWallWhiteColor();
                // The name is the bundle name without extension, then the sofa id, then the text
                // of ImageQuality.FullSize, under "sofas". For bundle "corner.unity3d" and id "17"
                // that is "sofas/corner17" followed by that text and ".jpg".
                var fileName = FileUtility.PathCombine("sofas", string.Format("{0}{1}{2}.jpg", Path.GetFileNameWithoutExtension(Session.SessionInfo.CurrentSofa.bundleName), Session.SessionInfo.CurrentSofa.id, ImageQuality.FullSize));
                // Writes the live material tiling, offset, angle and glossiness into the parts
                // before the entry is sent.
                UpdateSofaPieces();
                Session.SessionInfo.CurrentSofa.showOnAds = IsShownOnAds;
				// The same relative fileName serves as Path and initial Url; the absolute cache
				// path is used only to write and read the capture.
				var path = FileUtility.PathCombine(Session.SessionInfo.LocalCachePath, fileName);
                Debug.Log("Path to capture image: " + path);
                ScreenCapExporter.CreateScreenCap(path, 420, 240);
                var textureStorage = new TextureStorage()
                {
                    Path = fileName,
                    Quality = ImageQuality.FullSize,
                    Url = fileName,
                    Data = File.ReadAllBytes(path)
                };

                Session.SessionInfo.CurrentSofa.texturesStorage[ImageQuality.FullSize] = textureStorage;
                textureStorage.hash = Crypto.getMD5(textureStorage.Data);

                if (UISofaPainting.DefaultSofaFabric != null)
                {
                    Session.SessionInfo.CurrentSofa.defaultFabricId = UISofaPainting.DefaultSofaFabric.id;
                }

                // On false the collection is not saved here; the wall color is restored and the
                // window closed.
                if (!await UploadOrCreateSofaProductToServer(textureStorage, Session.SessionInfo.CurrentSofa))
                {
                    ReturnWallColor();
                    Return();
                    return;
                }
                // After a successful upload the entry is stored under its productId string, which
                // for a former variant is the id the server just returned.
                Session.SessionInfo.CurrentSofa.superId = null;
                DataContainer.Sofas[Session.SessionInfo.CurrentSofa.productId.ToString()] = Session.SessionInfo.CurrentSofa;
                await DataContainer.Sofas.SaveToJsonAsync();
                SaveVariantsToFile();
                ReturnWallColor();
                // Both loads are awaited with empty callbacks only to reload the texture and
                // object of the saved entry.
                await Session.SessionInfo.CurrentSofa.Load((Texture2D sofaTexture2D) =>
                {
                
                });
                await Session.SessionInfo.CurrentSofa.LoadObject(Session.SessionInfo.CurrentSofa.LoadAction, sofaObject =>
                {
                
                });
                // Marks the sofa list for refresh and updates watched and favorites before
                // closing.
                IsNeedsToUpdateSofas = true;
                Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
                Return();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            ReturnWallColor();
            Return();
        }
    }

    /// <summary>
    /// Posts a variant whose single attribute, named SofaEntry.parentIdString, holds the parent id
    /// as text. For parentId 42 the value is "42". On error the reply is shown and null returned.
    /// On success the sent DTO is returned, not the response.
    /// </summary>
    async private Task<ProductVariantDto> AddParentVariantToProduct(int productId, int parentId)
    {
        var idInUrl = new ProductIdInUrl(productId);
        var variantDto = new ProductVariantDto();
        variantDto.Attributes.Clear();
        variantDto.Attributes.Add(new ProductAttributeDto { Name = SofaEntry.parentIdString, Values = { new ProductAttributeValueDto { Value = parentId.ToString() } } });
        var sendResult = await NetworkSenderV2.SendAsync<ProductVariantDto, ProductVariantIdDto, ProductIdInUrl>(ClientApiV2.Post.create_variants,
            idInUrl, variantDto);
        if (sendResult.HasError)
        {
            MenuManager.Instance.ShowErrorReplyMessage(sendResult);
            return null;
        }
        return variantDto;
    }

    /// <summary>
    /// An entry without superId is just updated on the server. An entry with superId becomes a new
    /// product: it is added to the current project, swaps to the returned id, and may get a parent
    /// variant. Then it uploads its image, sends a product update, and is linked to the project
    /// locally.
    /// </summary>
    async private UniTask<bool> UploadOrCreateSofaProductToServer(TextureStorage textureStorage, SofaEntry sofaEntry)
    {
        if (sofaEntry is null)
        {
            return false;
        }
        sofaEntry.Disabled = false;
        if (sofaEntry.superId is null)
        {
            return await UpdateSofaProductToServer(textureStorage, sofaEntry);
        }
        else
        {
            ProjectData projectData = Session.SessionInfo.CurrentProject;
            var projectId = projectData.Id;
            var productInProject = new ProjectIdProductIdInUrl()
            {
                productId = sofaEntry.ProductEntryBase.productDto.ProductId,
                projectId = projectId
            };
            var addInProject = await NetworkSenderV2.SendAsync<NoParams, ProductIdDto, ProjectIdProductIdInUrl>(
                ClientApiV2.Post.add_product_in_project, productInProject);
            if (addInProject.HasError)
            {
                MenuManager.Instance.ShowErrorReplyMessage(addInProject);
                return false;
            }
            else
            {
                // The entry leaves the collection under its old productId here; none of the later
                // failure returns add it back.
                DataContainer.Sofas.Remove(sofaEntry.productId.ToString());
                var newProductId = addInProject.data.ProductId;
                ProductVariantDto variantDto = null;
                if (sofaEntry.cloneVariantProductId != null)
                {
                    // If this request fails variantDto stays null and the variant is simply not
                    // added at the end.
                    variantDto = await AddParentVariantToProduct(newProductId, sofaEntry.cloneVariantProductId!.Value);
                }
                sofaEntry.productId = newProductId;
                sofaEntry.ProductEntry.productDto.ProductId = newProductId;

                // UploadNewImage returns true on failure, so true means stop here.
                if (await UploadNewImage(textureStorage, sofaEntry))
                    return false;

                if (addInProject.HasError)
                {
                    MenuManager.Instance.ShowErrorReplyMessage(addInProject);
                    return false;
                }
                // isUsingProductId is true only while converting to the product DTO and is
                // restored before the result is checked.
                var oldValue = sofaEntry.isUsingProductId;
                sofaEntry.isUsingProductId = true;
                var productDto = ToLegacyConverter.ConvertEntryToProduct(sofaEntry);
                var updatedResult = await NetworkSenderV2.SendAsync<ProductDto, NoResponse>(ClientApiV2.Put.product_update, productDto);
                sofaEntry.isUsingProductId = oldValue;
                if (updatedResult.HasError)
                {
                    MenuManager.Instance.ShowErrorReplyMessage(updatedResult);
                    return false;
                }
                sofaEntry.superId = null;

                // Local project linking is skipped when the project id is -1.
                if (projectData is { Id: not -1 })
                {
                    AddSofaInProjects(sofaEntry, projectData.Id);
                }
                if (variantDto is not null)
                {
                    sofaEntry?.ProductEntry?.productDto?.Variants?.Add(variantDto);
                }
                await DataContainer.Sofas.SaveToJsonAsync();
            }
        }

        return true;
    }
    /// <summary>
    /// Asks for page 0, size 5, headers only, filtered to this single id. The product counts as
    /// existing when any value comes back. A request error counts as not existing.
    /// </summary>
    async private UniTask<bool> IsProductExistInServer(int productId)
    {
        var urlParamsForPost = new ListGetParam
        {
            size = 5,
            page = 0,
            headerOnly = true,
            requireOfferId = false,
            ids = new[] { productId }
        };
        var sendResult = await NetworkSenderV2.SendAsync<NoParams, ProductGetAllResponse, SortPageSizeUrlIdsParam>(ClientApiV2.Get.products_list_by_ids,
            urlParamsForPost);
        if (sendResult.HasError)
            return false;
        var products = sendResult.data.Values;
        return products is not null && products.Count > 0;
    }

    /// <summary>
    /// Nothing happens without a project id. If the project already lists the product the method
    /// returns before saving. When the project is not found the collection is still saved to disk.
    /// </summary>
    private void AddSofaInProjects(SofaEntry sofaEntry, int? projectId)
    {
        if (projectId.HasValue)
        {
            var project = Session.SessionInfo.ProjectsCollection.GetProjectById(projectId.Value);
            if (project != null)
            {
                var productIdNullable = new ProductIdDto
                {
                    ProductId = sofaEntry.productId,
                    Name = sofaEntry.name
                };
                if (project.Products.Any(x => x == sofaEntry.productId))
                {
                    return;
                }
                project.AddProduct(productIdNullable);
            }
            Session.SessionInfo.ProjectsCollection.SaveToDisc();
        }
    }

    /// <summary>
    /// The image goes first; if it fails no product update is sent. The conversion runs with
    /// isUsingProductId false, the old value is restored afterwards, and the result is true only
    /// when the update had no error.
    /// </summary>
    async private Task<bool> UpdateSofaProductToServer(TextureStorage textureStorage, SofaEntry sofaEntry)
    {

        if (await UploadNewImage(textureStorage, sofaEntry))
            return false;

        //Делаем обновление параметров продукта
        var oldValue = sofaEntry.isUsingProductId;
        sofaEntry.isUsingProductId = false;
        var productDto = ToLegacyConverter.ConvertEntryToProduct(sofaEntry);

        var updateResult = await NetworkSenderV2.SendAsync<ProductDto, NoResponse>(ClientApiV2.Put.product_update, productDto);
        if (updateResult.HasError)
        {
            MenuManager.Instance.ShowErrorReplyMessage(updateResult);
        }
        sofaEntry.isUsingProductId = oldValue;
        return !updateResult.HasError;

    }

    /// <summary>
    /// Returns true on failure and false on success. Attachments with the same file name are
    /// deleted first. The image is then sent as a JPEG in the multipart field "file", and on
    /// success the server URL replaces the local Url.
    /// </summary>
    async private static Task<bool> UploadNewImage(TextureStorage textureStorage, SofaEntry sofaEntry)
    {
        await DeleteAttachedImages(textureStorage, sofaEntry);
        var bundleFileName = Path.GetFileName(textureStorage.Path);
        var multipartFormSection = new IMultipartFormSection[]
        {
            new MultipartFormFileSection("file", textureStorage.Data, bundleFileName, "image/jpeg")
        };
        var idInUrl = new ProductIdInUrl(sofaEntry.productId);

        var sendResult =
            await NetworkSenderV2.SendAsyncMultipart<NoParams, ImageDto, ProductIdInUrl>(
                ClientApiV2.Post.products_upload_image, idInUrl, null, multipartFormSection);
        if (sendResult.HasError)
        {
            MenuManager.Instance.ShowErrorReplyMessage(sendResult);
            return true;
        }

        textureStorage.Url = sendResult.data.Url;
        return false;
    }

    /// <summary>
    /// Deletes, one request at a time, every product attachment whose Name equals the image file
    /// name. Server errors and exceptions are only logged, so the upload after it always proceeds.
    /// </summary>
    async private static Task DeleteAttachedImages(TextureStorage textureStorage, SofaEntry sofaEntry)
    {
        try
        {
            if (textureStorage != null)
            {
                var nameTexture = Path.GetFileName(textureStorage.Path);
                var attachments = sofaEntry.ProductEntry.productDto.Attachments;
                foreach (var attachment in attachments)
                {
                    if (attachment.Name.Equals(nameTexture))
                    {
                        var urlFormat = new ProductIdIdAttachmentIdParam
                        {
                            productId = sofaEntry.productId,
                            attachmentId = attachment.Id,
                        };
                        var result = await NetworkSenderV2.SendAsync<NoParams, NoResponse, ProductIdIdAttachmentIdParam>(
                               ClientApiV2.Delete.delete_attachment_file_product, urlFormat);
                        if (result.HasError)
                        {
                            Debug.LogError(result.ErrorFromServer.error);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void UpdateProjectVariantId(SofaEntry sofa)
    {
        _ = Session.SessionInfo.ProjectsCollection.GetProjectByProductId(sofa.productId);
    }
    /// <summary>
    /// Clones the current sofa, hides the original and shows the clone. The clone gets a fresh
    /// random productId and the original's id as superId, which later routes its upload through the
    /// create branch of UploadOrCreateSofaProductToServer. Its screenshot, storage and reload
    /// follow the same steps as SaveProjectAsync.
    /// </summary>
    async private UniTask ExportProjectAsync()
    {
        if (Session.SessionInfo.CurrentSofa is { } sofa)
        {
            //Ожидание загрузки для фикса бага с покраской стен
            await SetWallWhiteColor();

            var currentSofaClone = sofa.Clone(true);

            UpdateProjectVariantId(currentSofaClone);

            Session.SessionInfo.CurrentSofa.BundleObject.SetActive(false);
            ResetTransform(currentSofaClone);
            currentSofaClone.BundleObject.gameObject.SetActive(true);
            // A new variant always starts hidden from ads regardless of the original.
            currentSofaClone.showOnAds = false;

            var id = GetRandomUniqueSofaId(currentSofaClone);
            currentSofaClone.productId = id;
            currentSofaClone.superId = Session.SessionInfo.CurrentSofa.id;
            currentSofaClone.variantProjectId = Session.SessionInfo.CurrentProjectId;
            if (UISofaPainting.DefaultSofaFabric != null)
            {
                currentSofaClone.defaultFabricId = UISofaPainting.DefaultSofaFabric.id;
            }
            var fileName = FileUtility.PathCombine("sofas", string.Format("{0}{1}{2}.jpg", Path.GetFileNameWithoutExtension(Session.SessionInfo.CurrentSofa.bundleName), currentSofaClone.id, ImageQuality.FullSize));
            UpdateSofaPieces();
            var fileFullPath = FileUtility.PathCombine(Session.SessionInfo.LocalCachePath, fileName);
            ScreenCapExporter.CreateScreenCap(fileFullPath, 420, 240);
            var textureStorage = new TextureStorage()
            {
                Path = fileName,
                Quality = ImageQuality.FullSize,
                Url = fileName,
                Data = File.ReadAllBytes(fileFullPath)
            };

            textureStorage.hash = Crypto.getMD5(textureStorage.Data);

            currentSofaClone.texturesStorage[ImageQuality.FullSize] = textureStorage;
            if (UISofaPainting.DefaultSofaFabric != null)
            {
                currentSofaClone.defaultFabricId = UISofaPainting.DefaultSofaFabric.id;
            }

            // The collection is reloaded from disk before the clone is added, so the saves below
            // write the disk state plus the clone.
            await DataContainer.Sofas.ReadFromDiskAsync();
            UpdateProjectVariantId(currentSofaClone);

            DataContainer.Sofas.Add(currentSofaClone.id, currentSofaClone);

            await DataContainer.Sofas[currentSofaClone.id].Load((Texture2D sofaTexture2D) =>
            {
              
            });
            await DataContainer.Sofas[currentSofaClone.id].LoadObject(DataContainer.Sofas[currentSofaClone.id].LoadAction, sofaObject => { 
			});

            SaveVariantsToFile();
            await DataContainer.Sofas.SaveToJsonAsync();
            IsNeedsToUpdateSofas = true;
            Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
            ReturnWallColor();
            // The clone becomes the current sofa. updateWait is false only while the SwitchSofa
            // coroutine runs and is set back to true after it finishes.
            Session.SessionInfo.CurrentSofa = DataContainer.Sofas[currentSofaClone.id];
			SofaMoveController.instance.updateWait = false;
			await SofaController.instance.StartCoroutine(SofaController.SwitchSofa(Session.SessionInfo.CurrentSofa));
			SofaMoveController.instance.updateWait = true;
            Return();

        }
    }

    /// <summary>
    /// Copies parent, rotation and local scale from the current sofa's object; position is not
    /// copied.
    /// </summary>
    private static void ResetTransform(SofaEntry sofa)
    {
        sofa.BundleObject.transform.parent = Session.SessionInfo.CurrentSofa.BundleObject.transform.parent;
        sofa.BundleObject.transform.rotation = Session.SessionInfo.CurrentSofa.BundleObject.transform.rotation;

        sofa.BundleObject.transform.localScale = Session.SessionInfo.CurrentSofa.BundleObject.transform.localScale;
    }

    /// <summary>
    /// Draws from 0 up to int.MaxValue minus one and negates it, so the result is zero or negative.
    /// The draw repeats while its string is already a key. A draw of 12345 gives -12345, checked as
    /// "-12345". The incoming productId is overwritten before use.
    /// </summary>
    private static int GetRandomUniqueSofaId(SofaEntry sofa)
    {
        int id = sofa.productId;
        string idString;
        do
        {
            id = UnityEngine.Random.Range(0, int.MaxValue);
            id = -id;
            idString = id.ToString();

        } while (DataContainer.Sofas.ContainsKey(idString));

        return id;
    }

    /// <summary>
    /// Restores the wall color saved in the configuration and shows the background image again if
    /// one is set.
    /// </summary>
    private static void ReturnWallColor()
    {
        SofaColorAndLightController.instance.SetWallColor(ConfigurationSave.ConfigurationData.colorWall, true);
        SofaColorAndLightController.instance.SetBackgroundImageIfSet();
    }

    /// <summary>
    /// Uses the wall color of a freshly constructed ConfigurationData, not the saved one.
    /// </summary>
    async private static UniTask SetWallWhiteColor()
    {
        var data = new ConfigurationData();
        SofaColorAndLightController.instance.SetWallColor(data.colorWall, false);
        SofaColorAndLightController.instance.HideBackgroundImage();
        await UniTask.Yield(PlayerLoopTiming.Update);
    }

    /// <summary>
    /// Removes by sofa id; the variants file is rewritten only when saveToFile is true, but the
    /// refresh flag and watched list update always happen.
    /// </summary>
    public static void RemoveVariant(SofaEntry sofa, bool saveToFile)
    {
        DataContainer.Sofas.Remove(sofa.id);
        if (saveToFile)
            SaveVariantsToFile();
        IsNeedsToUpdateSofas = true;
        Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
    }

    public static void SaveVariantsToFile()
    {
        DataContainer.Sofas.SaveSofasVariantsJson();
    }

    /// <summary>
    /// Rebuilds the parts list in the order of the live pieces, matching each piece to a part by
    /// name. Parts with no matching piece are dropped, and two pieces with the same name add that
    /// part twice. Shader properties that are missing default to zero. Glossiness is written only
    /// for parts that have a Fabric.
    /// </summary>
    private void UpdateSofaPieces()
    {
        var sofaParts = new List<SofaEntry.SofaPart>();
        foreach (var sofaPiece in SofaController.GetSofaPieces())
        {
            var currentSofaPart = Session.SessionInfo.CurrentSofa.parts
                .FirstOrDefault(t => t.partName.Equals(sofaPiece.name));
            if (currentSofaPart != null)
            {
                currentSofaPart.tiling = sofaPiece.material.mainTextureScale;
                var offsets = Vector4.zero;
                if (sofaPiece.material.HasProperty("_UVOffset"))
                {
                    offsets = sofaPiece.material.GetVector("_UVOffset");
                }

                currentSofaPart.offset = new Vector2(offsets.x, offsets.y);
                var angle = 0f;
                if (sofaPiece.material.HasProperty("_Angle"))
                {
                    angle = sofaPiece.material.GetFloat("_Angle");
                }
                currentSofaPart.angle = angle;
                if (currentSofaPart.Fabric != null)
                {
                    var glossiness = 0f;
                    if (sofaPiece.material.HasProperty("_Glossiness"))
                    {
                        glossiness = sofaPiece.material.GetFloat("_Glossiness");
                    }
                    currentSofaPart.Fabric.textureApplyingGlossiness = glossiness;
                }
                sofaParts.Add(currentSofaPart);
            }
        }
        Session.SessionInfo.CurrentSofa.parts = sofaParts.ToList();
    }
}
