/*
 * Represents one furniture catalogue item and loads it for display. SofaEntry holds product
 * identifiers, descriptive fields, per-part fabric assignments and preview textures, and it looks
 * up related data through the shared DataContainer tables for fabrics, manufacturers and other
 * sofas. The 3D model is fetched on demand: LoadObject runs LoadObjectAsync, which downloads a
 * file under a path built from bundleName, parses it with an OBJ loader and registers the result
 * in ModelStorage. The isDownloading flag keeps overlapping loads of the same entry apart. Variant
 * links are read from parentId attributes in the product DTO, and SofaEntryTools uses them to
 * filter and order lists of entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Api2;
using Dummiesman;
using FileExtension;
using FileExtension.sdk.Tools;
using Google.Protobuf.Collections;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Ru.Seltevel.Data.V2;
using SDK.Tools.AssetBundleLoader;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using Wow.Common.WebRequests;
using Object = UnityEngine.Object;

namespace PelraTro.SelteVelCore.Data.Entry
{
    /// <summary>
    /// A furniture product with its identifiers, the fabric chosen for each named part, preview
    /// textures per image quality and a lazily loaded model; isDownloading, isDownloaded and
    /// BundleObject together track the model's load state.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Name {name} : productId {productId}")]
    public class SofaEntry
    {
        /// <summary>
        /// Attribute name on a variant DTO whose values hold a parent product id; GetParentClone,
        /// GetVariants, IsContainParentId and the sorting helpers all key on it.
        /// </summary>
        public const string parentIdString = "parentId";
        public bool Disabled;

        [JsonIgnore]
        public bool isUsingProductId = true;
        /// <summary>
        /// The key this entry is compared by: the numeric productId as text while isUsingProductId
        /// is true, otherwise OfferId, so entries that switch to offers may have a null id.
        /// </summary>
        public string id
        {
            get
            {
                if (isUsingProductId)
                {
                    return productId.ToString();
                }

                return OfferId;
            }
        }

        public int productId;
        /// <summary>
        /// Prefers OfferId and falls back to BaseOfferId when OfferId is null or empty; the result
        /// can still be null if both are unset.
        /// </summary>
        public string BaseOfferOrOfferId
        {
            get
            {
                if (!string.IsNullOrEmpty(OfferId))
                {
                    return OfferId;
                }

                return BaseOfferId;
            }
        }

        public string BaseOfferId;

        /// <summary>
        /// Set only by the copy constructor, where it records the productId of the first entry in a
        /// chain of copies, so a copy of a copy still points at the same source product.
        /// </summary>
        public int? cloneVariantProductId;
        public string OfferId;

        public float modelScaleFactor = 1.0f;
        public string name = "";
        public string bundleName = "";
        public string description = "";
        public string artisticDescription = "";

        public string manufacturerId = "";

        [JsonIgnore]
        public ManufacturerEntry Manufacturer
        {
            // Returns null when manufacturerId is null or not a key in
            // DataContainer.Manufacturers, so callers must handle a missing manufacturer.
            get
            {
                if (manufacturerId != null && DataContainer.Manufacturers.ContainsKey(manufacturerId))
                {
                    DataContainer.Manufacturers.TryGetValue(manufacturerId, out var t);
                    return t;
                }

                return null;
            }
        }

        public string promoteCollectionId = "";

        /// <summary>
        /// Compared with the current project id in GetAllModelVariants, so an entry with a negative
        /// productId still counts as a variant when it belongs to the open project; -1 marks no
        /// project.
        /// </summary>
        public int variantProjectId = -1;

        public DateTime createdAt;
        public DateTime timestamp;

        public int adsCollectionProductIdShow;
        public bool showOnAds;
        [JsonIgnore]
        public bool isDownloading { get; private set; }

        public string bundleDownloadUrl = "";

        [JsonIgnore]
        public bool isDownloaded { get; private set; }


        [JsonIgnore]
        public GameObject BundleObject
        {
            get;
            private set;
        }

        public string defaultFabricId = "";

        public Dictionary<ImageQuality, TextureStorage> texturesStorage = new Dictionary<ImageQuality, TextureStorage>();

        /// <summary>
        /// One named region of the model and the fabric placed on it, with texture tiling, offset
        /// and rotation angle; the resolved FabricEntry is cached in a private field that JSON
        /// ignores.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("PartName {partName} : FabricId {fabricId}")]
        public class SofaPart
        {
            public string partName;
            [JsonIgnore]
            public bool steady;
            public string fabricId;
            public Vector2 tiling = Vector2.one;
            public Vector2 offset = Vector2.zero;
            public float angle;
            [NonSerialized]
            [JsonIgnore]
            private FabricEntry fabric = null;
            [JsonConstructor]
            public SofaPart()
            {
            }
            /// <summary>
            /// Copies every field, including the cached fabric, so a clone resolves the same
            /// FabricEntry without a new lookup until its fabricId is changed.
            /// </summary>
            public SofaPart(SofaPart sofaPart)
            {
                angle = sofaPart.angle;
                offset = sofaPart.offset;
                tiling = sofaPart.tiling;
                fabricId = sofaPart.fabricId;
                steady = sofaPart.steady;
                partName = sofaPart.partName;
                fabric = sofaPart.fabric;
            }
            [JsonIgnore]
            public FabricEntry Fabric
            {
                get
                {
                    // The cache is rebuilt only when it is empty or its id no longer matches
                    // fabricId; with an empty fabricId the cached value, which may be null, is
                    // returned as is.
                    if (fabric == null || !fabric.id.Equals(fabricId))
                    {
                        if (!string.IsNullOrEmpty(fabricId))
                        {
                            // Looks the fabric up by id first, then by case-insensitive name, and
                            // lastly takes the default fabric, so a non-empty but unknown fabricId
                            // still yields a fabric instead of null.
                            fabric = DataContainer.Fabrics.FirstOrDefault(t => t.Value.id.Equals(fabricId)).Value;
                            if (fabric == null)
                            {
                                fabric = DataContainer.Fabrics.FirstOrDefault(t => t.Value.name.Equals(fabricId, StringComparison.OrdinalIgnoreCase)).Value;
                            }

                            if (fabric == null)
                            {
                                fabric = DataContainer.Fabrics.GetDefaultFabric();
                            }
                        }
                    }
                    return fabric;
                }
            }

            public SofaPart Clone()
            {
                return new SofaPart(this);
            }
        }

        public List<SofaPart> parts = new List<SofaPart>();

        public string superId;

        /// <summary>
        /// True for entries made by the copy constructor with asVariant, which sets superId to the
        /// id of the entry they were copied from.
        /// </summary>
        [JsonIgnore] public bool IsLocalVariant => !string.IsNullOrEmpty(superId);

        /// <summary>
        /// Keyed by attribute name and read by GetSofaAttribute; the copy constructor does not fill
        /// it, so a copy starts with it empty.
        /// </summary>
        [JsonIgnore] public Dictionary<string, ProductAttributeDto> attributeDictionary = new Dictionary<string, ProductAttributeDto>();
        public string typeOfFurniture;
        public string furniture_group;
        public string furniture_form;
        public string transformation_type;
        public string furniture_style;
        [JsonIgnore]
        private FabricEntry DefaultFabricEntry
        {
            get;
            set;
        }

        [JsonConstructor]
        public SofaEntry()
        {
        }
        public ProductEntry ProductEntry;

        public ProductEntry ProductEntryBase;
        /// <summary>
        /// Builds a copy that is used as a variant of the source. The source must have a non-null
        /// ProductEntry, because its DTO is cloned without a null check. Textures and parts are
        /// deep-copied item by item, so editing a copy's fabrics leaves the source unchanged.
        /// Fields not assigned here, such as createdAt, timestamp, variantProjectId and the
        /// furniture_ fields, keep their declared defaults in the copy.
        /// </summary>
        public SofaEntry(SofaEntry sofaEntry, bool asVariant = true)
        {
            // Keeps the earliest source id across repeated copies: copying product 42 gives 42,
            // and copying that copy again still gives 42 instead of the copy's own productId.
            if (sofaEntry.cloneVariantProductId.HasValue)
            {
                cloneVariantProductId = sofaEntry.cloneVariantProductId;
            }
            else
            {
                cloneVariantProductId = sofaEntry.productId;
            }

            ProductEntry = new ProductEntry(){productDto = sofaEntry.ProductEntry.productDto.Clone()};
            // BaseProduct may be null, and then ProductEntryBase holds a null DTO;
            // AttributesCombine handles that case.
            ProductEntryBase = new ProductEntry(){productDto = sofaEntry.ProductEntry.productDto.BaseProduct?.Clone()};
            OfferId = sofaEntry.OfferId;
            BaseOfferId = sofaEntry.BaseOfferId;
            productId = sofaEntry.productId;
            Disabled = sofaEntry.Disabled;
            defaultFabricId = sofaEntry.defaultFabricId;

            promoteCollectionId = sofaEntry.promoteCollectionId;
            manufacturerId = sofaEntry.manufacturerId;
            texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
            foreach (var d in sofaEntry.texturesStorage)
            {
                texturesStorage.Add(d.Key, d.Value.Clone());
            }

            name = sofaEntry.name;
            productId = sofaEntry.productId;
            // With asVariant, the copy points at the source's superId or, if that is empty, at the
            // source's own id; for example, copying product 42 with no superId gives superId "42".
            // Without asVariant the source's superId is copied unchanged.
            superId = asVariant ? string.IsNullOrEmpty(sofaEntry.superId) ?sofaEntry.id: sofaEntry.superId : sofaEntry.superId;
            bundleName = sofaEntry.bundleName;
            description = sofaEntry.description;
            artisticDescription = sofaEntry.artisticDescription;
            showOnAds = sofaEntry.showOnAds;
            modelScaleFactor = sofaEntry.modelScaleFactor;
            parts = new List<SofaPart>();
            foreach (var d in sofaEntry.parts)
            {
                parts.Add(d.Clone());
            }

            bundleDownloadUrl = sofaEntry.bundleDownloadUrl;
            BundleObject = ModelStorage.GetInstance(sofaEntry.bundleName);
            isDownloaded = sofaEntry.isDownloaded;
            DefaultFabricEntry = sofaEntry.DefaultFabricEntry;
            typeOfFurniture = sofaEntry.typeOfFurniture;
        }

        /// <summary>
        /// Returns the first value of the named attribute, or "" when the attribute is missing or
        /// has no values.
        /// </summary>
        public string GetSofaAttribute(string attributeName)
        {
            if (DictExtensions.GetValueOrDefault(attributeDictionary, attributeName) is { } attributeProduct)
            {
                foreach (var t in attributeProduct.Values)
                {
                    return t.Value;
                }
            }

            return "";
        }

        /// <summary>
        /// Follows parentId attributes from this entry's variants to the sofa they name and repeats
        /// from there, returning the last sofa reached. Each return yields sofaParent whenever it
        /// is non-null, because the argument is passed down unchanged; with null the walk's end
        /// point comes back. Values that are not integers, or that name an unknown product, are
        /// skipped.
        /// </summary>
        public SofaEntry GetParentClone(SofaEntry sofaParent = null)
        {
            if (ProductEntry?.productDto?.Variants == null)
            {
                return sofaParent == null ? this : sofaParent;
            }
            foreach (var variantProduct in ProductEntry?.productDto?.Variants)
            {
                foreach (var productAttribute in variantProduct.Attributes)
                {
                    if (productAttribute.Name == parentIdString)
                    {
                        foreach (var t in productAttribute.Values)
                        {
                            if (int.TryParse(t.Value, out var parentProductId))
                            {
                                var parentSofa = DataContainer.Sofas.GetValueOrDefault(parentProductId .ToString());
                                if (parentSofa != null)
                                {
                                    return parentSofa.GetParentClone(sofaParent);
                                }
                            }
                        }
                    }
                }
            }
            return sofaParent == null ? this : sofaParent;
        }
        /// <summary>
        /// Reads the attribute from the ancestor found by GetParentClone first and uses this
        /// entry's own value only when the ancestor gives an empty string.
        /// </summary>
        public string GetSofaAttributeByParentClone(string attributeName)
        {
            var attributeValue = "";
            var variantParentOfTheSofa = GetParentClone(null);
            if (variantParentOfTheSofa != null)
            {
                attributeValue = variantParentOfTheSofa.GetSofaAttribute(attributeName);
            }

            if (string.IsNullOrEmpty(attributeValue))
            {
                attributeValue = GetSofaAttribute(attributeName);
            }

            return attributeValue;
        }
        public SofaEntry Clone(bool asVariant = true)
        {
            return new SofaEntry(this, asVariant);
        }

        public string GetNameAndBundle()
        {
            return name + "//" + bundleName;
        }

        public void ClearData()
        {
        }




        /// <summary>
        /// Download-complete callback that only updates the load flags; unlike LoadAction it does
        /// not build a model from the file.
        /// </summary>
        public void CacheAction(byte[] bytes, string filename)
        {
            isDownloaded = true;
            isDownloading = false;
        }
        public void LoadAction(byte[] bytes, string filename)
        {
            isDownloaded = true;
            // Parses the downloaded file and stores the result in ModelStorage under bundleName,
            // so later loads of the same bundle can reuse it.
            BundleObject = ModelStorage.AddModel(bundleName, new OBJLoader().Load(filename));
            isDownloading = false;
        }

        /// <summary>
        /// Coroutine that waits for any load in progress, exits early when there is no bundle or
        /// the model is already ready, and reuses a model already held in ModelStorage; otherwise
        /// it only downloads the file to the bundle path and marks it as downloaded, without
        /// parsing it.
        /// </summary>
        private IEnumerator SaveObject()
        {
            while (isDownloading)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(bundleName) || IsThisReady())
            {
                yield break;
            }

            isDownloading = true;
            var findedModel = ModelStorage.GetModel(bundleName);
            if (findedModel != null)
            {
                isDownloaded = true;
                BundleObject = findedModel;
                isDownloading = false;
            }
            else
            {
                yield return AssetBundleLoader.instance.LoadFile(
                    new Uri(Session.SessionInfo.ContentUrl).Append(bundleDownloadUrl).AbsoluteUri,
                    GetRelativePathToBundle(), true, false, (bytes, filename) =>
                    {
                        isDownloaded = true;
                        isDownloading = false;
                    }, true);
            } 

            yield return null;

            isDownloading = false;
        }

        /// <summary>
        /// Loads the model once and shares it through ModelStorage. Callers wait one FixedUpdate at
        /// a time while another load holds isDownloading, then skip the work if the model has
        /// become ready in the meantime. The file is downloaded with a callback that records where
        /// it was saved, parsed asynchronously, and registered under bundleName.
        /// </summary>
        private async Task LoadObjectAsync()
        {
            UnityEngine.Debug.Log($"SofasEntry LoadObject(Action<byte[], string>) {name} ");

            while (isDownloading)
            {
                await Awaiters.FixedUpdate;
            }
            if (string.IsNullOrEmpty(bundleName) || IsThisReady())
            {
                return;
            }

            isDownloading = true;

            var findedBundleObj = ModelStorage.GetModel(bundleName);
            if (findedBundleObj != null)
            {
                isDownloaded = true;
                BundleObject = findedBundleObj;
                isDownloading = false;
            }
            else
            {
                string filenameLoadedFile = null;

                PerformanceTools.StartWatch("OBJLoader.Load");

                var relativeLoadPath = bundleDownloadUrl;

                var relativePathToBundle = GetRelativePathToBundle();

                // ModelUrlContainer remembers which server URL each local bundle path came from; a
                // download is forced when no record exists or when bundleDownloadUrl differs from
                // the recorded URL, so a changed URL replaces the file on disk.
                var forceDownload = false;
                ModelUrl existedContainer = DataContainer.ModelUrlContainer.GetValueOrDefault(relativePathToBundle);
                if (existedContainer != null)
                {
                    if (!existedContainer.urlFromRootServer.Equals(bundleDownloadUrl))
                    {
                        forceDownload = true;
                    }
                }
                else
                {
                    forceDownload = true;
                }

                // Adjusts the relative path by reference before it is appended to the content
                // server root; bundleDownloadUrl itself is left unchanged for the URL record
                // below.
                NetworkValues.ClearUrl(ref relativeLoadPath);
                await AssetBundleLoader.instance.LoadFileAsync(
                    new Uri(Session.SessionInfo.ContentUrl).Append(relativeLoadPath  ).AbsoluteUri,
                    GetRelativePathToBundle(), true, forceDownload, (bytes, pathLoadedFile) =>
                    {
                        isDownloaded = true;
                        filenameLoadedFile = pathLoadedFile;
                    }, true);
                // A null file name means the completion callback never ran, so the flag is cleared
                // and no model is built; BundleObject stays as it was.
                if (filenameLoadedFile == null)
                {
                    isDownloading = false;
                    return;
                }

                if (forceDownload)
                {


                    // The record is updated only after a successful forced download, so a failed
                    // download leaves the old URL and forces another download next time.
                    DataContainer.ModelUrlContainer[relativePathToBundle] = new ModelUrl()
                    {
                        modelName = relativePathToBundle, 
                        urlFromRootServer = bundleDownloadUrl,
                    };

                    await DataContainer.ModelUrlContainer.SaveToJsonAsync();
                }

                var gameObjectModel = await new OBJLoaderAsync().LoadAsync(filenameLoadedFile);
                BundleObject = ModelStorage.AddModel(bundleName, gameObjectModel);

                isDownloading = false;
                PerformanceTools.Stopwatch();
            }

            await Awaiters.FixedUpdate;

            isDownloading = false;
        }

        /// <summary>
        /// Collects entries that share this one's name and bundleName. An entry qualifies when its
        /// productId is non-negative or its variantProjectId equals the open project's id. When a
        /// project is open, it must also be among the project's products or be a local variant.
        /// Entries with this id are left out and this entry is appended once, then the list is
        /// sorted so entries carrying parentId come first.
        /// </summary>
        public List<SofaEntry> GetAllModelVariants()
        {
            var nameAndBundle = this.name + "//" + bundleName;
            var allModelVariants = new List<SofaEntry>();
            HashSet<int> collectionIds = null;
            if (Session.SessionInfo.CurrentProject != null)
            {
                collectionIds = Session.SessionInfo.CurrentProject.Products;
            }

            var projectId = Session.SessionInfo.CurrentProjectId;
            foreach (var sofaEntry in DataContainer.Sofas.Values)
            {
                var nameAndBundleOther = sofaEntry.name + "//" + sofaEntry.bundleName;
                if (nameAndBundle == nameAndBundleOther)
                {
                    if (sofaEntry.productId >= 0 || projectId == sofaEntry.variantProjectId)
                    {
                        if (collectionIds != null)
                        {
                            if (sofaEntry.id != this.id && (collectionIds.Contains(sofaEntry.productId) || sofaEntry.IsLocalVariant))
                                allModelVariants.Add(sofaEntry);
                        }
                        else
                        {
                            if (sofaEntry.id != this.id)
                                allModelVariants.Add(sofaEntry);
                        }
                    }
                }
            }
            allModelVariants.Add(this);
            return allModelVariants.SortSofasFirstGlobalVariants();
        }

        /// <summary>
        /// True when any variant of the product DTO has a parentId attribute; false when
        /// ProductEntry or its DTO is null.
        /// </summary>
        public bool IsContainParentId()
        {
            if (ProductEntry?.productDto == null)
            {
                return false;
            }

            foreach (var variantProduct in ProductEntry.productDto.Variants)
            {
                foreach (var productAttribute in variantProduct.Attributes)
                {
                    if (productAttribute.Name == parentIdString)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Waits one fixed update, then calls finish at once if the model is ready, or after
        /// LoadObjectAsync completes otherwise; finish can receive null if that load failed.
        /// </summary>
        public IEnumerator LoadObject(Action<byte[], string> saveAction, Action<GameObject> finish = null)
        {
            yield return new WaitForFixedUpdate();

            if (IsThisReady())
            {
                finish?.Invoke(BundleObject);
            }
            else
            {
                yield return LoadObjectAsync().AsIEnumerator();
                finish?.Invoke(BundleObject);
            }
        }
        public IEnumerator Load(Action<Texture2D> result = null, ImageQuality imageQuality = ImageQuality.FullSize)
        {
            UnityEngine.Debug.Log($"SofasEntry Load(Action<Texture2D>, ImageQuality) {name} ");

            // A quality with no stored texture is reported by calling result with null instead of
            // raising an error.
            if (!texturesStorage.ContainsKey(imageQuality))
            {
                result?.Invoke(null);
                yield break;
            }

            yield return texturesStorage[imageQuality].LoadTexture(d =>
            {
                result?.Invoke(d);
            });
        }

        public IEnumerator Load(Action<Sprite> result = null, ImageQuality imageQuality = ImageQuality.FullSize)
        {
            UnityEngine.Debug.Log($"SofasEntry Load(Action<Sprite>, ImageQuality)  {name}");

            // Same contract as the Texture2D overload: the result is null when no texture exists
            // for the requested quality.
            if (!texturesStorage.ContainsKey(imageQuality))
            {
                result?.Invoke(null);
                yield break;
            }

            yield return texturesStorage[imageQuality].LoadSprite(d =>
            {
                result?.Invoke(d);
            });
        }
        public Sprite GetSprite(ImageQuality imageQuality = ImageQuality.FullSize)
        {
            if (texturesStorage.ContainsKey(imageQuality))
            {
                return texturesStorage[imageQuality].Sprite;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// A model counts as ready only when it is marked downloaded, its object exists and it has
        /// at least one Renderer in its hierarchy, so an empty parsed model triggers a new load.
        /// </summary>
        public bool IsThisReady()
        {
            return isDownloaded && BundleObject != null && BundleObject.gameObject != null && BundleObject.GetComponentsInChildren<Renderer>().Length > 0;
        }

        /// <summary>
        /// Progress is all-or-nothing: 0 until the download completes, then 1, with no partial
        /// values.
        /// </summary>
        public float GetDownloadingProgress()
        {
            if(!isDownloaded)
                return 0f;
            return 1f;
        }

        /// <summary>
        /// Destroys the loaded model and clears isDownloaded so the next LoadObject fetches it
        /// again; textures are released only when unloadImages is true, and either step can run
        /// without the other.
        /// </summary>
        public void Unload(bool unloading = true, bool unloadImages = false)
        {
            if (unloading && BundleObject != null)
            {
                isDownloaded = false;
                UnityEngine.Object.Destroy(BundleObject.gameObject);
                BundleObject = null;
            }

            if (unloadImages && texturesStorage != null)
            {
                foreach (var d in texturesStorage)
                {
                    d.Value.UnloadTexture();
                }
            }

            ClearData();
        }


        /// <summary>
        /// Caches the global default fabric on first use; later changes to the default are not seen
        /// by this entry.
        /// </summary>
        public FabricEntry GetDefaultFabricEntry()
        {
            if (DefaultFabricEntry == null)
            {
                DefaultFabricEntry = DataContainer.Fabrics.GetDefaultFabric();
            }

            return DefaultFabricEntry;
        }


        /// <summary>
        /// Resolves each part's fabric by name first and then by dictionary key, skips parts whose
        /// fabric is not found, and returns each fabric collection once, in the order parts
        /// reference them.
        /// </summary>
        public List<CollectionEntry> GetAppliedCollections()
        {
            var appliedCollections = new List<CollectionEntry>();

            for (var i = 0; i < parts.Count; i++)
            {
                var f = DataContainer.Fabrics.GetByName(parts[i].fabricId);
                if (f == null && DataContainer.Fabrics.ContainsKey(parts[i].fabricId))
                {
                    f = DataContainer.Fabrics[parts[i].fabricId];
                }

                if (f != null)
                {
                    if (!appliedCollections.Contains(f.GetCollection()))
                    {
                        appliedCollections.Add(f.GetCollection());
                    }
                }
            }

            return appliedCollections;
        }

        /// <summary>
        /// Lowercases the whole path, so bundle "Corner_A" maps to "sofas/corner_a"; this string is
        /// both the local cache path and the ModelUrlContainer key.
        /// </summary>
        public string GetRelativePathToBundle()
        {
            return $"sofas/{bundleName}".ToLower();
        }

        public string GetFullPathToBundle()
        {
            return AssetBundleLoader.GetFullPath(GetRelativePathToBundle());
        }
        [JsonIgnore]
        public RepeatedField<ProductAttributeDto> AttributesCombine
        {
            // Computed once and cached. With both DTOs present, base and product attributes are
            // merged; with only one present, that one's list is used directly. If both are null
            // nothing is cached and the check repeats on each access. ProductEntry and
            // ProductEntryBase themselves must be non-null.
            get
            {
                if (_attributesCombine == null)
                {
                    if (ProductEntry.productDto != null && ProductEntryBase.productDto != null)
                    {
                        _attributesCombine = ProductCombineUtil.ProductAttributesCombine(ProductEntryBase.productDto.Attributes, ProductEntry.productDto.Attributes);
                    }
                    else if (ProductEntry.productDto != null && ProductEntryBase.productDto == null)
                    {
                        _attributesCombine = ProductEntry.productDto.Attributes;
                    }
                    else if(ProductEntry.productDto == null && ProductEntryBase.productDto != null )
                    {
                        _attributesCombine = ProductEntryBase.productDto.Attributes;
                    }
                }
                return _attributesCombine;
            }
        }
        [JsonIgnore]
        private RepeatedField<ProductAttributeDto> _attributesCombine;

        /// <summary>
        /// Builds a new list on every access, so repeated reads do not share or keep edits.
        /// </summary>
        public IList<Variant> VariantCollection => GetVariants();

        public List<Variant> GetVariants()
        {
            return GetVariants(ProductEntry?.productDto?.Variants);
        }

        /// <summary>
        /// Builds one Variant per DTO with its sid and price. If an attribute is a parentId that
        /// resolves to a known sofa, the whole result is replaced by that sofa's variants, worked
        /// out the same way. Otherwise name and value are overwritten by each attribute in turn, so
        /// a variant ends with the last attribute's name and its last value.
        /// </summary>
        private List<Variant> GetVariants(RepeatedField<ProductVariantDto> variantsIn)
        {

            if (variantsIn == null)
                return new List<Variant>();

            List<Variant> variants = new List<Variant>();

            foreach (var productVariantDto in variantsIn)
            {
                Variant variant = new Variant()
                {
                    sid = productVariantDto.Sid,
                    price = productVariantDto.Price
                };
                variants.Add(variant);
                foreach (var productAttributeDto in productVariantDto.Attributes)
                {
                    if (productAttributeDto.Name == parentIdString)
                    {
                        foreach (var t in productAttributeDto.Values)
                        {
                            if (int.TryParse(t.Value, out var parentProductId))
                            {
                                var parentSofa = DataContainer.Sofas.GetValueOrDefault(parentProductId.ToString());
                                if (parentSofa != null)
                                {
                                    return GetVariants(parentSofa.ProductEntry.productDto.Variants);
                                }
                            }
                        }
                    }

                    variant.name = productAttributeDto.Name;

                    foreach (var t in productAttributeDto.Values)
                    {
                        variant.value = t.Value;
                    }

                }


            }

            return variants;
        }
        /// <summary>
        /// A part whose fabricId parses to a negative integer marks a local fabric: "-3" returns
        /// true, while "12" or a non-numeric id does not.
        /// </summary>
        public bool IsContentLocalFabric()
        {
            if (parts != null && parts.Any())
            {
                foreach (var part in parts)
                {

                    if (int.TryParse(part.fabricId, out var fabricId))
                    {
                        if (fabricId < 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Helpers that order variant lists and choose which catalogue entries a project shows.
    /// </summary>
    public static class SofaEntryTools
    {
        /// <summary>
        /// Two passes over the input, so entries with a parentId attribute come first and the rest
        /// follow, each group in input order; a null input returns null.
        /// </summary>
        public static List<SofaEntry> SortSofasFirstGlobalVariants(this IEnumerable<SofaEntry> sofasList)
        {
            if (sofasList == null)
            {
                return null;
            }
            var sortedSofas = new List<SofaEntry>();
            foreach (var sofaEntry in sofasList)
            {
                if (sofaEntry.IsContainParentId())
                {
                    sortedSofas.Add(sofaEntry);
                }
            }

            foreach (var sofaEntry in sofasList)
            {
                if (!sofaEntry.IsContainParentId())
                {
                    sortedSofas.Add(sofaEntry);
                }
            }

            return sortedSofas;
        }

        public static bool CheckPermissionsShowDisableModel()
        {
            return Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames.view_model_in_technical_fabric);
        }

        /// <summary>
        /// Returns one entry per name and bundle pair from the project's products, sorted by name.
        /// Disabled entries are left out unless isShowDisableModels is set, and entries with a
        /// parentId attribute are always left out. A pair is marked as taken only after an entry
        /// passes every check, so a later entry with the same name can still be chosen if an
        /// earlier one was filtered out.
        /// </summary>
        public static IEnumerable<SofaEntry> GetSofasVariantsByProject(ProjectData projectDto, bool isShowDisableModels = false)
        {
            var collectionIds = projectDto.Products;
            var sofaEntries = new List<SofaEntry>(100);
            var currentNames = new HashSet<string>();

            foreach (var sofaEntry in DataContainer.Sofas.Values)
            {
                if (sofaEntry.Disabled && !isShowDisableModels)
                {
                    continue;
                }
                var nameAndBundle = sofaEntry.name + "//" + sofaEntry.bundleName;
                if (currentNames.Contains(nameAndBundle))
                {
                    continue;
                }

                if(!collectionIds.Contains(sofaEntry.productId))
                {
                    continue;
                }
                if (sofaEntry.IsContainParentId())
                {
                    continue;
                }
                sofaEntries.Add(sofaEntry);
                currentNames.Add(nameAndBundle);
            }

            return sofaEntries.OrderBy((entry)=>entry.name);
        }
    }
}
