/*
 * Holds one catalogue fabric: fields filled from JSON, tag flags, and a map from ImageQuality to
 * TextureStorage that coroutines fill on demand. HQ, MQ and LQ storages derive from the FullSize
 * texture, and LowArt and MidArt derive from Art, each tied to a cache file path from GetFilePath.
 * IsLoading is set only by LoadTextures, and later LoadTextures and Load calls wait frame by frame
 * until it clears. Unload and UnloadMobile first ask IsUsing, which checks the session's default
 * fabric, current fabric, collection and sofa.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// IsUsing compares entries by id against the default fabric and sofa parts, but by name against
/// the current fabric and the collection fabrics.
/// </summary>
[DebuggerDisplay("ID {id} : Name {name}")]
public class FabricEntry : EntryBase {
    /// <summary>
    /// A negative value marks a local fabric; id is its decimal string and serves as the key in
    /// sofa part and collection lookups.
    /// </summary>
    public int productId;

    public string id => productId.ToString();

    /// <summary>
    /// When a sofa is current, IsUsing reports every local fabric as in use without checking its
    /// parts.
    /// </summary>
    public bool IsLocalFabric => productId < 0;

    public string OfferId;
    public string BaseOfferId;
    /// <summary>
    /// OfferId wins when non-empty; for OfferId "" and BaseOfferId "b" the result is "b".
    /// </summary>
    public string BaseOfferOrOfferId => string.IsNullOrEmpty(OfferId) ? BaseOfferId : OfferId;

    /// <summary>
    /// Empty defaults remain when the JSON omits these fields, so Manufacturers can iterate them
    /// directly.
    /// </summary>
    public string[] manufacturerIds = { };
    public string[] similarFabricIds = { };
    public string[] companionFabricIds = { };

    public string name = "";
    public string description = "";
    public string artisticDescription = "";
    public bool showInCatalog = true;
    public bool Disabled { get; set; } = false;

    public bool IsShow => showInCatalog && !Disabled;
    public ProductType? productType = ProductType.Ткань;
    public bool InProject;

    /// <summary>
    /// The Is* flags and ContainedTags read this with Contains, so repeated tags change nothing.
    /// </summary>
    public FabricTag[] tags = { };
    public UIColors[] colors = { };

    public string producingCountry = "";
    public string designTypeName = "";
    public string rapportSizeDescription = "";

    /// <summary>
    /// Both rapport sizes are textureApplyingSize scaled by 10, e.g. x = 14.5 gives 145; z is not
    /// used.
    /// </summary>
    public float rapportSizeWidth => textureApplyingSize.x * 10f;
    public float rapportSizeHeight => textureApplyingSize.y * 10f;

    public string fabricRollWidth = "";
    public string materialAbrasionResistance = "";

    public string brand = "";

    public string materialDensity = "";
    public string materialDirection = "";

    public string[] materialsList = { };
    public FabricCare[] careList = { };
    public FabricDetail[] detailsList = { };

    public string storeUnits = "п/м";
    public int storeMinimumOrder = 1;
    public float storePrice;

    public bool storeAvailable = true;

    /// <summary>
    /// Checks only that FullSize and HQ entries exist, not that they are loaded.
    /// </summary>
    [JsonIgnore] public bool IsShowByTextures => texturesStorage != null && texturesStorage.ContainsKey(ImageQuality.FullSize) && texturesStorage.ContainsKey(ImageQuality.HQ);

    [JsonIgnore] public bool IsNew => tags.Contains(FabricTag.New);
    [JsonIgnore] public bool IsHit => tags.Contains(FabricTag.Hit);
    [JsonIgnore] public bool IsSale => tags.Contains(FabricTag.Sale);
    [JsonIgnore] public bool IsEasyClean => tags.Contains(FabricTag.EasyClean);

    /// <summary>
    /// Entries are added lazily, and Art, LowArt and MidArt may be given the storage already held
    /// under HQ or MQ rather than a new one.
    /// </summary>
    public Dictionary<ImageQuality, TextureStorage> texturesStorage = new Dictionary<ImageQuality, TextureStorage>();

    public float textureApplyingGlossiness = 0.05f;

    /// <summary>
    /// Применяя материал с этой текстурой, его нет необходимости применять как новую текстуру материала, с ним и так работают
    /// </summary>
    public bool textureApplyingAsSteady;

    public Vector3 textureApplyingSize = Vector3.one;

    /// <summary>
    /// Null until GetCollection finds a matching collection; after that the lookup goes straight to
    /// this id.
    /// </summary>
    public int? collectionIdProduct;

    [NonSerialized] [JsonIgnore] public ProductEntry ProductEntry;
    /// <summary>
    /// True when the HQ or the FullSize storage exists and is IsReadyToUse; &amp;&amp; binds
    /// tighter than ||, so each pair is tested together.
    /// </summary>
    [JsonIgnore] public bool IsLoaded => texturesStorage != null && 
                                         (texturesStorage.ContainsKey(ImageQuality.HQ) && texturesStorage[ImageQuality.HQ].IsReadyToUse
                                         || texturesStorage.ContainsKey(ImageQuality.FullSize) && texturesStorage[ImageQuality.FullSize].IsReadyToUse);

    /// <summary>
    /// Held for the whole of LoadTextures; the Load overloads only wait on it and never set it.
    /// </summary>
    [JsonIgnore] public bool IsLoading { get; private set; }
    private bool _inProject;
    /// <summary>
    /// This cache holds paths without the collection subfolder and the next one holds paths with
    /// it; an entry is computed once and never refreshed, so later changes to name, type or
    /// collection leave it as it was.
    /// </summary>
    private Dictionary<ImageQuality, string> cachingFilePath = new Dictionary<ImageQuality, string>();
    private Dictionary<ImageQuality, string> cachingSearchInFilePath = new Dictionary<ImageQuality, string>();

    public FabricEntry() {
    }

    /// <summary>
    /// Swapping in a filtered copy avoids removing keys from texturesStorage while enumerating it,
    /// which would throw.
    /// </summary>
    public void ClearUnloadableTextureStorages() {
        var newTexturesStorage = new Dictionary<ImageQuality, TextureStorage>();
        foreach (var pair in texturesStorage) {
            if (!string.IsNullOrEmpty(pair.Value.Url)) {
                newTexturesStorage.Add(pair.Key, pair.Value);
            }
        }

        texturesStorage = newTexturesStorage;
    }

    /// <summary>
    /// Checks run in order: default fabric by id, then current fabric and collection fabrics by
    /// name. With no sofa the answer is false, a local fabric counts as used, and otherwise a sofa
    /// part must hold a fabric with this id; a part with a null Fabric never matches.
    /// </summary>
    public bool IsUsing() {
        if (id.Equals(DataContainer.Fabrics.GetDefaultFabric().id)) {
            return true;
        }

        if (Session.SessionInfo.CurrentFabric != null && Session.SessionInfo.CurrentFabric.name.Equals(name)) {
            return true;
        }

        if (Session.SessionInfo.CurrentCollection != null) {
            foreach (var collectionFabric
                in Session.SessionInfo.CurrentCollection.Fabrics) {
                if (collectionFabric.name.Equals(name)) return true;
            }
        }

        if (Session.SessionInfo.CurrentSofa == null) {
            return false;
        }

        if (IsLocalFabric) {
            return true;
        }

        foreach (var part in Session.SessionInfo.CurrentSofa.parts) {
            if (id.Equals(part.Fabric?.id)) return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike Unload, an empty argument list passes through, so UnloadMobile() unloads every
    /// storage unless the fabric is in use.
    /// </summary>
    public void UnloadMobile(params ImageQuality[] imageQuality) {
        if (IsUsing()) {
            return;
        }

        UnloadUnsafe(imageQuality);
    }

    /// <summary>
    /// A null or empty list does nothing here, so unloading every quality needs UnloadMobile or
    /// UnloadUnsafe with no arguments.
    /// </summary>
    public void Unload(params ImageQuality[] imageQuality) {
        if (imageQuality == null || imageQuality.Length == 0) {
            return;
        }

        if (IsUsing()) {
            return;
        }

        UnloadUnsafe(imageQuality);
    }

    /// <summary>
    /// Skips IsUsing. With no qualities every storage is unloaded; otherwise only listed qualities
    /// that have an entry are. Entries stay in the dictionary either way.
    /// </summary>
    public void UnloadUnsafe(params ImageQuality[] imageQuality) {
        if (imageQuality == null || imageQuality.Length == 0) {
            if (texturesStorage != null && texturesStorage.Count > 0) {
                foreach (var value in texturesStorage.Values) {
                    value.Unload();
                }
            }

            return;
        }

        if (imageQuality == null) return;

        foreach (var iq in imageQuality) {
            if (texturesStorage != null && texturesStorage.ContainsKey(iq)) {
                texturesStorage[iq].Unload();
            }
        }
    }

    public void UnloadAllImmediately() {
        foreach (var pair in texturesStorage) {
            pair.Value.Unload();
            pair.Value.ClearData();
        }
    }

    /// <summary>
    /// Rebuilt on each access; ids missing from DataContainer.Manufacturers are skipped, and a
    /// repeated id is added twice.
    /// </summary>
    [JsonIgnore]
    public List<ManufacturerEntry> Manufacturers {
        get {
            var outputManufacturers = new List<ManufacturerEntry>();

            foreach (string id in manufacturerIds) {
                if (DataContainer.Manufacturers.ContainsKey(id))
                    outputManufacturers.Add(DataContainer.Manufacturers[id]);
            }

            return outputManufacturers;
        }
    }

    /// <summary>
    /// A path with "http" anywhere in it is returned unchanged; any other path is appended to
    /// Session.SessionInfo.ContentUrl.
    /// </summary>
    private string GetUriByPath(string path) {
        if (!path.Contains("http")) {
            return new Uri(Session.SessionInfo.ContentUrl).Append(path).AbsoluteUri;
        }

        return path;
    }

    /// <summary>
    /// A relative path loses everything up to the first '/' at index 2 or later, e.g. "/c/x/y.jpg"
    /// gives "x/y.jpg"; with no such '/', IndexOf gives -1 and the whole path is kept.
    /// </summary>
    private string GetLocalOverridePathByPath(string path, ImageQuality imageQuality) {
        if (!path.Contains("http")) {
            return path.Substring(path.IndexOf("/", 2, StringComparison.Ordinal) + 1);
        }
        return GetFilePath(imageQuality);
    }

    /// <summary>
    /// Builds LocalCachePath/rapports/folder[/collection]/name+quality.jpg, where folder is the
    /// type's description or, if blank, the collection name; e.g. description "D", collection "C",
    /// name "N" and HQ give rapports/D/C/NHQ.jpg, or rapports/D/NHQ.jpg when searchInCollection is
    /// false. A null collection name interpolates as empty.
    /// </summary>
    public string GetFilePath(ImageQuality imageQuality, bool searchInCollection = true) {
        if (searchInCollection) {
            if (!cachingSearchInFilePath.ContainsKey(imageQuality)) {
                string value = Path.Combine(Session.SessionInfo.LocalCachePath,
                    $"rapports/{(!string.IsNullOrWhiteSpace(type.ToDescription()) ? type.ToDescription() : GetCollection()?.name)}/{GetCollection()?.name}/{name}{imageQuality}.jpg");
                cachingSearchInFilePath[imageQuality] = value; 
            }
            return cachingSearchInFilePath[imageQuality];
        }

        if (!cachingFilePath.ContainsKey(imageQuality)) {
            string value = Path.Combine(Session.SessionInfo.LocalCachePath,
                $"rapports/{(!string.IsNullOrWhiteSpace(type.ToDescription()) ? type.ToDescription() : GetCollection()?.name)}/{name}{imageQuality}.jpg");
            cachingFilePath[imageQuality] = value;
        }
        return cachingFilePath[imageQuality];
    }

    /// <summary>
    /// Fills only the missing cache entries for both path variants.
    /// </summary>
    public void UpdateCachingPaths(ImageQuality imageQuality) {
        GetFilePath(imageQuality);
        GetFilePath(imageQuality, false);
    }

    /// <summary>
    /// The flag is checked and set with no yield between, so two runs cannot both pass the wait.
    /// </summary>
    public IEnumerator LoadTextures(Action result = null, bool unload = false) {
        Debug.Log("FabricEntry LoadTextures(Action, bool) --0-- \n" + name);
        while (IsLoading) yield return null;
        bool unloadAfterAll = unload;
        IsLoading = true;

        if (texturesStorage == null) {
            texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
        }

        // A missing HQ, LQ, MQ or MipMap file, or a FullSize storage that is absent or not ready,
        // means FullSize must be loaded to derive from; with no FullSize entry the callback runs
        // and loading ends early.
        if (!File.Exists(GetFilePath(ImageQuality.HQ)) ||
            !File.Exists(GetFilePath(ImageQuality.LQ)) ||
            !File.Exists(GetFilePath(ImageQuality.MQ)) ||
            !File.Exists(GetFilePath(ImageQuality.MipMap)) ||
            !texturesStorage.ContainsKey(ImageQuality.FullSize) ||
            !texturesStorage[ImageQuality.FullSize].IsReadyToUse) {

            if (!texturesStorage.ContainsKey(ImageQuality.FullSize)) {
                result?.Invoke();
                IsLoading = false;
                yield break;
            }

            yield return texturesStorage[ImageQuality.FullSize].LoadTexture(null);
            // Because FullSize was loaded here, everything is unloaded at the end even when unload
            // is false.
            unloadAfterAll = true;
        }

        // FullSize is present on every path reaching here, so its texture seeds any missing HQ, LQ
        // and MQ entries.
        if (!texturesStorage.ContainsKey(ImageQuality.HQ))
            texturesStorage.Add(ImageQuality.HQ,
                new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(ImageQuality.HQ), ImageQuality.HQ)
            );

        if (!texturesStorage.ContainsKey(ImageQuality.LQ))
            texturesStorage.Add(ImageQuality.LQ,
                new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(ImageQuality.LQ), ImageQuality.LQ)
            );

        if (!texturesStorage.ContainsKey(ImageQuality.MQ))
            texturesStorage.Add(ImageQuality.MQ,
                new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(ImageQuality.MQ), ImageQuality.MQ)
            );

        // Art comes from its non-collection cache file when that exists, otherwise from the HQ
        // storage; an existing Art entry is loaded first and is replaced the same way if it still
        // has no texture.
        if (!texturesStorage.ContainsKey(ImageQuality.Art)) {
            if (File.Exists(GetFilePath(ImageQuality.Art, false))) {
                texturesStorage.Add(ImageQuality.Art,
                    new TextureStorage(GetFilePath(ImageQuality.Art, false), ImageQuality.Art)
                );
            } else {
                texturesStorage.Add(ImageQuality.Art, texturesStorage[ImageQuality.HQ]);
            }
        } else {
            yield return texturesStorage[ImageQuality.Art].Load((a, b) => { });
            if (texturesStorage[ImageQuality.Art].Texture == null) {
                if (File.Exists(GetFilePath(ImageQuality.Art, false))) {
                    texturesStorage[ImageQuality.Art] = new TextureStorage(texturesStorage[ImageQuality.Art].Texture,
                        GetFilePath(ImageQuality.Art, false), ImageQuality.Art);
                } else {
                    texturesStorage[ImageQuality.Art] = texturesStorage[ImageQuality.HQ];
                }
            }
        }

        // LowArt falls back to MQ when Art has no texture; MidArt below falls back to HQ.
        if (!texturesStorage.ContainsKey(ImageQuality.LowArt) && texturesStorage.ContainsKey(ImageQuality.Art)) {
            if (texturesStorage[ImageQuality.Art].Texture != null) {
                texturesStorage.Add(ImageQuality.LowArt,
                    new TextureStorage(texturesStorage[ImageQuality.Art].Texture, GetFilePath(ImageQuality.LowArt), ImageQuality.LowArt)
                );
            } else {
                texturesStorage.Add(ImageQuality.LowArt, texturesStorage[ImageQuality.MQ]);
            }
        }

        if (!texturesStorage.ContainsKey(ImageQuality.MidArt) && texturesStorage.ContainsKey(ImageQuality.Art)) {
            if (texturesStorage[ImageQuality.Art].Texture != null) {
                texturesStorage.Add(ImageQuality.MidArt,
                    new TextureStorage(texturesStorage[ImageQuality.Art].Texture, GetFilePath(ImageQuality.MidArt), ImageQuality.MidArt)
                );
            } else {
                texturesStorage.Add(ImageQuality.MidArt, texturesStorage[ImageQuality.HQ]);
            }
        }

        yield return null;
        // With no qualities, UnloadUnsafe unloads every storage, FullSize included, but keeps all
        // entries and cache paths.
        if (unloadAfterAll) {
            UnloadUnsafe();
        }

        result?.Invoke();
        IsLoading = false;
    }

    /// <summary>
    /// Creates a missing entry only for HQ, MQ, LQ, LowArt or MidArt; other qualities, existing
    /// entries, or a map for which Empty() is true add nothing.
    /// </summary>
    public IEnumerator LoadTexture(ImageQuality imageQuality) {
        if (texturesStorage.Empty()) {
            yield break;
        }

        if (!texturesStorage.ContainsKey(imageQuality)) {
            switch (imageQuality) {
                case ImageQuality.HQ:
                case ImageQuality.MQ:
                case ImageQuality.LQ:
                    if (!texturesStorage.ContainsKey(ImageQuality.FullSize)) {
                        yield break;
                    }

                    // FullSize is loaded only when it has no texture and this quality's cache file
                    // is missing; otherwise the new storage gets whatever FullSize holds now.
                    if (texturesStorage[ImageQuality.FullSize].Texture == null && !File.Exists(GetFilePath(imageQuality))) {
                        yield return texturesStorage[ImageQuality.FullSize].LoadTexture(null);
                    }

                    texturesStorage.Add(imageQuality,
                        new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(imageQuality), imageQuality));
                    break;
                case ImageQuality.LowArt:
                case ImageQuality.MidArt:
                    // Art comes from its cache file or, when HQ is absent, from the HQ storage
                    // loaded through Load; if HQ exists but the file does not, the next check
                    // still creates an Art storage for that path.
                    if (!texturesStorage.ContainsKey(ImageQuality.Art)) {
                        if (File.Exists(GetFilePath(ImageQuality.Art, false))) {
                            texturesStorage.Add(ImageQuality.Art,
                                new TextureStorage(GetFilePath(ImageQuality.Art, false),
                                    ImageQuality.Art));
                        } else if (!texturesStorage.ContainsKey(ImageQuality.HQ)) {
                            yield return Load(()=>{}, new []{ImageQuality.HQ});
                            texturesStorage.Add(ImageQuality.Art, texturesStorage[ImageQuality.HQ]);
                        }
                    }

                    if (!texturesStorage.ContainsKey(ImageQuality.Art)) {
                        texturesStorage.Add(ImageQuality.Art, new TextureStorage(
                            GetFilePath(ImageQuality.Art, false), ImageQuality.Art));
                    }

                    // Art is loaded only if the derived cache file is missing; if it still has no
                    // texture, FullSize, created for its non-collection path if needed, becomes
                    // the source.
                    if (texturesStorage[ImageQuality.Art].Texture == null && !File.Exists(GetFilePath(imageQuality))) {
                        yield return texturesStorage[ImageQuality.Art].LoadTexture(null);
                    }

                    if (texturesStorage[ImageQuality.Art].Texture == null && !File.Exists(GetFilePath(imageQuality))) {
                        if (!texturesStorage.ContainsKey(ImageQuality.FullSize)) {
                            texturesStorage.Add(ImageQuality.FullSize, new TextureStorage(GetFilePath(ImageQuality.FullSize, false),ImageQuality.FullSize));
                        }
                        yield return texturesStorage[ImageQuality.FullSize].LoadTexture(null);

                        texturesStorage.Add(imageQuality, new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(imageQuality), imageQuality));
                    } else {
                        // Art is unloaded right after its texture goes into the derived storage.
                        texturesStorage.Add(imageQuality,
                            new TextureStorage(texturesStorage[ImageQuality.Art].Texture, GetFilePath(imageQuality), imageQuality));
                        if (texturesStorage.ContainsKey(ImageQuality.Art)) {
                            texturesStorage[ImageQuality.Art].Unload();
                        }
                    }

                    break;
            }
        }

        yield return null;
    }

    /// <summary>
    /// Waits on IsLoading without taking it, tries to create the FullSize and requested entries,
    /// then lets that storage load and report its texture; with no entry the callback gets null at
    /// once.
    /// </summary>
    public IEnumerator Load(Action<Texture> finishCallback, ImageQuality imageQuality = ImageQuality.FullSize) {
        while (IsLoading) yield return null;
        if (texturesStorage == null) {
            texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
        }

        if (!texturesStorage.ContainsKey(ImageQuality.FullSize)) {
            yield return LoadTexture(ImageQuality.FullSize);
        }

        if (!texturesStorage.ContainsKey(imageQuality)) {
            yield return LoadTexture(imageQuality);
        }

        if (texturesStorage.ContainsKey(imageQuality)) {
            yield return texturesStorage[imageQuality].LoadTexture(finishCallback);
        } else {
            finishCallback(null);
        }
    }
    /// <summary>
    /// Each quality's texture load and then its sprite load run to completion in order;
    /// finishCallback runs once at the end, straight after the wait for an empty list.
    /// </summary>
    public IEnumerator Load(Action finishCallback, params ImageQuality[] imageQualities) {
        while (IsLoading) yield return null;
        foreach (var imageQuality in imageQualities) {
            yield return Load((Texture texture) => { }, imageQuality);
            yield return Load((Sprite sprite) => { }, imageQuality);
        }
        
        finishCallback.Invoke();
    }

    /// <summary>
    /// When FullSize is absent this first asks LoadTexture for the source of the requested quality:
    /// FullSize for HQ, MQ and LQ, or Art for LowArt and MidArt.
    /// </summary>
    public IEnumerator Load(Action<Sprite> finishCallback, ImageQuality imageQuality = ImageQuality.FullSize) {
        while (IsLoading) yield return null;
        if (texturesStorage == null) {
            texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
        }

        if (!texturesStorage.ContainsKey(ImageQuality.FullSize)) {
            switch (imageQuality) {
                case ImageQuality.HQ:
                case ImageQuality.MQ:
                case ImageQuality.LQ:
                    if (!texturesStorage.ContainsKey(ImageQuality.FullSize)) {
                        yield return LoadTexture(ImageQuality.FullSize);
                    }
                    break;

                case ImageQuality.LowArt:
                case ImageQuality.MidArt:
                    if (!texturesStorage.ContainsKey(ImageQuality.Art)) {
                        yield return LoadTexture(ImageQuality.Art);
                    }

                    break;
            }
        }

        if (!texturesStorage.ContainsKey(imageQuality)) {
            yield return LoadTexture(imageQuality);
        }

        if (!texturesStorage.ContainsKey(imageQuality)) {
            Debug.Log("FabricEntry Load(Action<Sprite>, ImageQuality imageQuality) --4-- \n" + name +
                      "\nfinishCallback(null);");
            finishCallback(null);
        } else {
            Debug.Log("FabricEntry Load(Action<Sprite>, ImageQuality imageQuality) --5-- \n" + name +
                      "\nyield return texturesStorage[imageQuality].LoadSprite(finishCallback);");
            yield return texturesStorage[imageQuality].LoadSprite(finishCallback);
        }
    }

    /// <summary>
    /// Returns what the storage holds now without loading; null when the map or the entry is
    /// missing. GetTexture works the same way.
    /// </summary>
    public Sprite GetSprite(ImageQuality quality) {
        if (texturesStorage != null && texturesStorage.ContainsKey(quality)) {
            return texturesStorage[quality].Sprite;
        }

        return null;
    }

    public Texture2D GetTexture(ImageQuality quality) {
        if (texturesStorage != null && texturesStorage.ContainsKey(quality)) {
            return texturesStorage[quality].Texture;
        }

        return null;
    }

    /// <summary>
    /// The search takes the first collection whose fabricProductId contains id or whose fabricIds
    /// contains name, and stores its productId; later calls look up that id. While nothing matches,
    /// every call searches again.
    /// </summary>
    public CollectionEntry GetCollection() {
        CollectionEntry collection;
        if (collectionIdProduct == null) {
            collection = DataContainer.Collections.FirstOrDefault(t => t.Value.fabricProductId.Contains(id) || t.Value.fabricIds.Contains(name)).Value;
            if (collection != null) {
                collectionIdProduct = collection.productId;
            }
        } else {
            collection = DataContainer.Collections.GetValueOrDefault<string, CollectionEntry>(collectionIdProduct.ToString());
        }

        return collection;
    }

    /// <summary>
    /// Compares description or enum name ignoring case; unmatched text, null included, gives
    /// FabricType.Велюр.
    /// </summary>
    private static FabricType GetFabricType(string text) {
        foreach (FabricType fabricType in Enum.GetValues(typeof(FabricType))) {
            if (fabricType.ToDescription().Equals(text, StringComparison.OrdinalIgnoreCase) ||
                fabricType.ToString().Equals(text, StringComparison.OrdinalIgnoreCase)) return fabricType;
        }

        return FabricType.Велюр;
    }

    /// <summary>
    /// Its description names the top cache folder in GetFilePath; a blank description makes the
    /// collection name take its place.
    /// </summary>
    public FabricType? type;

    /// <summary>
    /// Lists tags in the fixed order Hit, New, Sale, EasyClean, each at most once, whatever their
    /// order or repeats in tags.
    /// </summary>
    [JsonIgnore]
    public List<FabricTag> ContainedTags {
        get {
            var tags = new List<FabricTag>();
            if (IsHit) tags.Add(FabricTag.Hit);
            if (IsNew) tags.Add(FabricTag.New);
            if (IsSale) tags.Add(FabricTag.Sale);
            if (IsEasyClean) tags.Add(FabricTag.EasyClean);

            return tags;
        }
    }
}
