/*
 * Describes one catalog collection and manages its images across several quality levels. Its
 * fabric and manufacturer ids are resolved into entries through the shared DataContainer lookups,
 * and the resolved fabric list is cached. Each quality level has its own TextureStorage in
 * texturesStorage. The FullSize texture is the source for the HQ, LQ and MQ storages, HQ is the
 * source for Art, and Art is the source for LowArt. The IsLoading flag works as a lock between
 * coroutines, so only one LoadTextures or sprite Load on the same entry runs at a time. The filter
 * helpers (color, price, category, tag) test the resolved fabrics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Utility;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension;
using FileExtension.sdk;
using FileExtension.sdk.Tools;
using Google.Protobuf.WellKnownTypes;
using PelraTro.SelteVelCore;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

[System.Diagnostics.DebuggerDisplay("ID {id} : Name {name}")]
public class CollectionEntry : EntryBase
{
    public string id => productId.ToString();
    public int productId;
    public string OfferId;
    public string BaseOfferId;
    /// <summary>
    /// Visible only when catalog display is enabled and the entry is not disabled.
    /// </summary>
    public bool IsShow => showInCatalog && !Disabled;
    public bool Disabled;
    public string name;
    public string description;

    /// <summary>
    /// Uses OfferId when it is non-empty; otherwise falls back to BaseOfferId, which may itself be
    /// null.
    /// </summary>
    public string BaseOfferOnChildOfferId
    {
        get
        {
            if (!string.IsNullOrEmpty(OfferId)) return OfferId;
            return BaseOfferId;
        }
    }

    public string[] fabricIds = new string[0];
    public string[] fabricProductId = new string[0];
    /// <summary>
    /// False when no fabrics resolve, because Any on an empty list is false.
    /// </summary>
    [JsonIgnore] public bool IsAvailable => Fabrics.Any(x => x.storeAvailable);
    [JsonIgnore] public bool IsLoading { get; private set; }
    public string[] manufacturerId;
    /// <summary>
    /// Keyed by quality level, so each quality has at most one storage. Callers check ContainsKey
    /// before indexing, because the indexer throws on a missing key.
    /// </summary>
    public Dictionary<ImageQuality, TextureStorage> texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
    public bool showInCatalog = true;
    public string promote_collection_id;

    public override string ToString()
    {
        // Unity's JsonUtility writes only serializable fields, so the computed properties and the
        // JsonIgnore/NonSerialized caches are left out of the text.
        return JsonUtility.ToJson(this);
    }

    [NonSerialized] [JsonIgnore] private List<FabricEntry> _fabrics;
    public string caption;

    public int category;
    public float storeSamplePrice;
    [NonSerialized] [JsonIgnore] public ProductEntry ProductEntry;
    [JsonIgnore] private List<FabricTag> _containedTags;
    private bool _isShow;
    public string brand = "";

    [JsonIgnore]
    public ManufacturerEntry[] Manufacturers
    {
        // Builds a new array on every access. Unknown ids are skipped silently, and manufacturerId
        // must be non-null or the loop throws.
        get
        {
            List<ManufacturerEntry> manufacturerEntries = new List<ManufacturerEntry>();
            foreach (string strId in manufacturerId)
            {
                ManufacturerEntry manufacturer = DataContainer.Manufacturers.GetValueOrDefault(strId);
                if (manufacturer != null)
                {
                    manufacturerEntries.Add(manufacturer);
                }
            }

            return manufacturerEntries.ToArray();
        }
    }

    public string storeSampleUnits = "штука" ;
    public bool storeSampleAvailable = true;

    /// <summary>
    /// Keeps only the storages that have a non-empty Url. It builds a new dictionary because
    /// removing entries from a Dictionary while enumerating it throws.
    /// </summary>
    public void ClearUnloadableTextureStorages()
    {
        Dictionary<ImageQuality, TextureStorage> storages = new Dictionary<ImageQuality, TextureStorage>();
        foreach (KeyValuePair<ImageQuality, TextureStorage> pair in texturesStorage)
        {
            if (!string.IsNullOrEmpty(pair.Value.Url))
            {
                storages.Add(pair.Key, pair.Value);
            }
        }

        texturesStorage = storages;
    }

    /// <summary>
    /// Produces a collage sprite from the first three fabric HQ textures and stores it under
    /// ImageQuality.Collage. If a collage storage already exists, this skips straight to loading
    /// it.
    /// </summary>
    public IEnumerator CreateTextureFromTiles(Action<Sprite> result, int partImageWight = 192, int partImageHeight = 192,
        int step = 32)
    {
        Debug.Log($"CollectionEntry {name} CreateTextureFromTiles(Action<Sprite>, int, int, int)");
        if (!texturesStorage.Keys.Contains(ImageQuality.Collage))
        {
            // The cached collage file is named after the collection, so two collections with the
            // same name share one file.
            string localTileImagePath = Path.Combine(Session.SessionInfo.LocalCachePath, "collections",
                $@"{name}_tiles.jpg");
            if (File.Exists(localTileImagePath))
            {
                texturesStorage.Add(ImageQuality.Collage, new TextureStorage(localTileImagePath, ImageQuality.Collage));

                // Texture must be loaded before the sprite is built from it.
                yield return texturesStorage[ImageQuality.Collage].LoadTexture();
                yield return texturesStorage[ImageQuality.Collage].LoadSprite();
                result(texturesStorage[ImageQuality.Collage].Sprite);
                yield break;
            }

            // The null check runs before Count is read. With no fabrics there is nothing to draw,
            // so the callback gets null.
            if (Fabrics == null || Fabrics.Count <= 0)
            {
                Debug.LogError("Can't create texture from tiles because of fabric list is empty");
                result(null);
                yield break;
            }

            List<Texture2D> first3Tiles = new List<Texture2D>();

            // Always takes three tiles and repeats the last fabric when fewer exist. With two
            // fabrics the indices are 0, 1, 1.
            for (int i = 0; i < 3; i++)
            {
                FabricEntry fabric = i < Fabrics.Count ? Fabrics[i] : Fabrics.Last();
                // Remembers whether the fabric was already loaded, so only textures loaded by this
                // call are unloaded afterward and other users keep theirs.
                bool wasLoaded = fabric.IsLoaded;
                yield return fabric.Load(() => { }, ImageQuality.HQ);
                yield return fabric.LoadTextures(delegate
                {
                    // Tiles are added in the order their callbacks run, which is loop order here
                    // because each load is awaited before the next iteration.
                    first3Tiles.Add(TexturesUtilities.ScaleBilinear(fabric.texturesStorage[ImageQuality.HQ].Texture, partImageWight,
                        partImageHeight));
                    if (!wasLoaded)
                    {
                        fabric.Unload(ImageQuality.HQ);
                    }
                }, false);
            }

            int outWidth, outHeight;
            // Canvas is the tile size plus two steps on each axis. With the defaults, 192 + 32*2
            // gives 256 x 256.
            outHeight = outWidth = partImageWight + step * 2;
            outHeight = partImageHeight + step * 2;
            Texture2D tilesTexture = new Texture2D(outWidth, outHeight, TextureFormat.ARGB32, false, true);
            // Starts from fully transparent white so the areas the tiles leave uncovered stay
            // see-through.
            tilesTexture = TexturesUtilities.SetOneColor(tilesTexture, new Color(1f, 1f, 1f, 0f));
            // Each tile is placed at offsets shifted by one step from the previous one, (64,0),
            // (32,32) and (0,64) with the defaults, so the three overlap like a staircase and the
            // later draws cover the earlier ones.
            tilesTexture = TexturesUtilities.DrawTextureInTexture(tilesTexture, step * 2, 0, first3Tiles[0]);
            tilesTexture = TexturesUtilities.DrawTextureInTexture(tilesTexture, step, step, first3Tiles[1]);
            tilesTexture = TexturesUtilities.DrawTextureInTexture(tilesTexture, 0, step * 2, first3Tiles[2]);
            tilesTexture.Apply();

            texturesStorage.Add(ImageQuality.Collage,
                new TextureStorage(tilesTexture, localTileImagePath, ImageQuality.Collage));
            // The scaled tiles are no longer needed once they are composited.
            first3Tiles.Clear();
        }

        // Both paths into this point, a newly composited collage or one stored earlier, end in
        // this load.
        yield return texturesStorage[ImageQuality.Collage].Load(delegate(Texture2D texture, Sprite sprite)
        {
            result(sprite);
        });
    }

    /// <summary>
    /// With no arguments it unloads the large or auxiliary qualities (FullSize, CubeMap, NormalMap,
    /// MipMap, MetalMap) and keeps the smaller previews. Storage entries stay in the dictionary;
    /// only their contents are unloaded.
    /// </summary>
    public void UnloadUnsafe(params ImageQuality[] imageQuality)
    {
        if (imageQuality == null || imageQuality.Length <= 0)
        {
            imageQuality = new[]
            {
                ImageQuality.FullSize,
                ImageQuality.CubeMap,
                ImageQuality.NormalMap,
                ImageQuality.MipMap,
                ImageQuality.MetalMap
            };
        }

        foreach (ImageQuality quality in imageQuality)
        {
            if (texturesStorage != null && texturesStorage.ContainsKey(quality))
            {
                texturesStorage[quality].Unload();
            }
        }
    }

    public string GetFilePath(ImageQuality imageQuality)
    {
        // The quality's enum name is appended straight to the collection name. For example,
        // "Alpha" at HQ becomes collections/AlphaHQ.jpg under the local cache path.
        return Path.Combine(Session.SessionInfo.LocalCachePath, $@"collections/{name}{imageQuality}.jpg");
    }

    /// <summary>
    /// Makes sure the HQ, LQ, MQ, Art and LowArt storages exist and are derived from the FullSize
    /// texture. If FullSize has to be loaded for this, it is unloaded again at the end.
    /// </summary>
    public IEnumerator LoadTextures(Action result = null)
    {
        Debug.Log($"CollectionEntry {name} LoadTextures(Action)");
        // Waits frame by frame while another load on this entry holds the flag.
        while (IsLoading)
        {
            yield return null;
        }

        bool unloadAfterAll = false;
        IsLoading = true;
        if (texturesStorage == null)
        {
            texturesStorage = new Dictionary<ImageQuality, TextureStorage>();
        }

        // The FullSize source is needed when any cached derivative file is missing or FullSize is
        // not ready. MipMap is checked here even though this method does not create it.
        if (!File.Exists(GetFilePath(ImageQuality.HQ))
            || !File.Exists(GetFilePath(ImageQuality.LQ))
            || !File.Exists(GetFilePath(ImageQuality.MQ))
            || !File.Exists(GetFilePath(ImageQuality.MipMap))
            || !texturesStorage.ContainsKey(ImageQuality.FullSize)
            || !texturesStorage[ImageQuality.FullSize].IsReadyToUse)
        {
            // Without a FullSize storage nothing can be derived. The callback still runs and the
            // flag is released, so waiting callers do not stall.
            if (!texturesStorage.ContainsKey(ImageQuality.FullSize))
            {
                result?.Invoke();
                IsLoading = false;
                yield break;
            }

            yield return texturesStorage[ImageQuality.FullSize].LoadTexture();
            unloadAfterAll = true;
        }

        if (!texturesStorage.ContainsKey(ImageQuality.HQ))
        {
            texturesStorage.Add(ImageQuality.HQ,
                new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(ImageQuality.HQ),
                    ImageQuality.HQ));
        }

        if (!texturesStorage.ContainsKey(ImageQuality.LQ))
        {
            texturesStorage.Add(ImageQuality.LQ,
                new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(ImageQuality.LQ),
                    ImageQuality.LQ));
        }

        if (!texturesStorage.ContainsKey(ImageQuality.MQ))
        {
            texturesStorage.Add(ImageQuality.MQ,
                new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(ImageQuality.MQ),
                    ImageQuality.MQ));
        }

        if (!texturesStorage.ContainsKey(ImageQuality.Art))
        {
            // Derived from HQ, not FullSize, so HQ must already exist at this point, which the
            // step above ensures.
            texturesStorage[ImageQuality.Art] =
                new TextureStorage(texturesStorage[ImageQuality.HQ].Texture, GetFilePath(ImageQuality.Art),
                    ImageQuality.Art);
        }

        // Art is always present by now, so LowArt is created from Art whenever it is missing.
        if (!texturesStorage.ContainsKey(ImageQuality.LowArt) && texturesStorage.ContainsKey(ImageQuality.Art))
        {
            texturesStorage.Add(ImageQuality.LowArt,
                new TextureStorage(texturesStorage[ImageQuality.Art].Texture, GetFilePath(ImageQuality.LowArt),
                    ImageQuality.LowArt));
        }

        // Gives the new storages one frame before FullSize is unloaded.
        yield return null;
        if (unloadAfterAll)
        {
            UnloadUnsafe();
        }

        // The callback runs before the flag is cleared, so anything the callback starts on this
        // entry that waits on IsLoading is deferred.
        result?.Invoke();
        IsLoading = false;
    }

    /// <summary>
    /// Checks whether one quality's cached file still matches its stored MD5 hash, and rebuilds the
    /// storage from FullSize when it is missing or stale. This method does not take the IsLoading
    /// lock.
    /// </summary>
    public IEnumerator LoadTexture(ImageQuality imageQuality)
    {
        Debug.Log($"CollectionEntry {name} LoadTexture(ImageQuality)");
        bool needReload = false;
        string fileHash = "";
        if (texturesStorage == null) yield break;

        // Only storages that carry a hash are verified. A missing file leaves fileHash empty, so
        // any non-empty stored hash counts as a mismatch.
        if (texturesStorage.ContainsKey(imageQuality) && !string.IsNullOrEmpty(texturesStorage[imageQuality].hash))
        {
            string filePath = GetFilePath(imageQuality);
            if (File.Exists(filePath))
            {
                // The file is read and hashed off the main thread, and each UniTask is awaited as
                // a coroutine.
                UniTask<byte[]> loadBytes = FileUtility.ReadFileAsyncThread(filePath);
                yield return loadBytes.ToCoroutine();
                var md5Hash = Crypto.getMD5Async(loadBytes.Result);
                yield return md5Hash.ToCoroutine();
                fileHash = md5Hash.Result;
            }

            needReload = texturesStorage[imageQuality].hash != fileHash;
        }

        if (texturesStorage.ContainsKey(ImageQuality.FullSize) && (!texturesStorage.ContainsKey(imageQuality) ||
            needReload))
        {
            // Recomputed against the FullSize hash, so the earlier result for this quality is
            // replaced.
            needReload = texturesStorage[ImageQuality.FullSize].hash != fileHash;
            // && binds tighter than ||, so FullSize is loaded either when its texture is absent
            // and no cached file exists, or whenever a reload is needed.
            if (texturesStorage[ImageQuality.FullSize].Texture == null &&
                !File.Exists(GetFilePath(imageQuality)) || needReload)
            {
                yield return texturesStorage[ImageQuality.FullSize].LoadTexture();
            }

            if (!texturesStorage.ContainsKey(imageQuality))
            {
                texturesStorage.Add(imageQuality,
                    new TextureStorage(texturesStorage[ImageQuality.FullSize].Texture, GetFilePath(imageQuality),
                        imageQuality));
            }

            // FullSize is freed as soon as the derived storage has been created from it, so the
            // full-resolution image does not stay in memory.
            if (texturesStorage[ImageQuality.FullSize].Texture != null)
            {
                texturesStorage[ImageQuality.FullSize].Unload();
            }
        }

        yield return null;
    }

    /// <summary>
    /// Loads a texture for a quality that already has a storage and passes null when it does not.
    /// It neither waits for IsLoading nor derives missing qualities.
    /// </summary>
    public IEnumerator Load(Action<Texture2D> result = null, ImageQuality imageQuality = ImageQuality.FullSize)
    {
        if (!texturesStorage.ContainsKey(imageQuality))
        {
            result?.Invoke(null);
            yield break;
        }

        yield return texturesStorage[imageQuality].LoadTexture(result);
    }

    /// <summary>
    /// Loads a sprite after waiting for other loads on this entry to finish. It verifies FullSize
    /// first, derives the requested quality if it is missing, and passes null if that quality still
    /// cannot be produced.
    /// </summary>
    public IEnumerator Load(Action<Sprite> result = null, ImageQuality imageQuality = ImageQuality.FullSize)
    {
        while (IsLoading)
        {
            yield return null;
        }

        // FullSize goes through hash verification whenever it has a hash or is absent. For
        // FullSize itself, LoadTexture can only verify it; it cannot create it.
        if (texturesStorage == null || !texturesStorage.ContainsKey(ImageQuality.FullSize) ||
            !string.IsNullOrEmpty(texturesStorage[ImageQuality.FullSize].hash))
        {
            yield return LoadTexture(ImageQuality.FullSize);
        }

        if (!texturesStorage.ContainsKey(imageQuality))
        {
            yield return LoadTexture(imageQuality);
        }

        if (!texturesStorage.ContainsKey(imageQuality))
        {
            result?.Invoke(null);
            yield break;
        }

        yield return texturesStorage[imageQuality].LoadSprite(result);
    }

    /// <summary>
    /// Frees the contents of every storage but keeps the entries, so their paths and hashes can be
    /// used to load them again later.
    /// </summary>
    public void Unload()
    {
        if (texturesStorage == null)
        {
            return;
        }

        foreach (KeyValuePair<ImageQuality, TextureStorage> pair in texturesStorage)
        {
            pair.Value.Unload();
        }
    }

    /// <summary>
    /// Resolves fabricProductId (not fabricIds) through DataContainer.Fabrics and caches the
    /// result. An empty cache is rebuilt on each access, so ids that resolved to nothing are
    /// retried later. When DataContainer.Fabrics is null, the current cache is returned unchanged.
    /// </summary>
    [JsonIgnore] public List<FabricEntry> Fabrics
    {
        get
        {
            if (DataContainer.Fabrics != null)
            {
                if (fabricEntries == null || fabricEntries.Count <= 0)
                {
                    fabricEntries = new List<FabricEntry>(fabricProductId.Length);
                    foreach (string fabricId in fabricProductId)
                    {
                        FabricEntry fabric = DataContainer.Fabrics.GetValueOrDefault(fabricId);
                        if (fabric != null)
                        {
                            fabricEntries.Add(fabric);
                        }
                    }
                }
            }

            return fabricEntries;
        }
    }

    [NonSerialized] [JsonIgnore] private List<FabricEntry> fabricEntries = new List<FabricEntry>();

    /// <summary>
    /// A fabric matches if any of its colors equals the title by enum name or by description,
    /// ignoring case.
    /// </summary>
    public bool IsContainColor(string colorTitle)
    {
        foreach (FabricEntry fabricEntry in Fabrics)
        {
            foreach (UIColors fabricEntryColor in fabricEntry.colors)
            {
                if (fabricEntryColor.ToString().Equals(colorTitle, StringComparison.OrdinalIgnoreCase) ||
                    fabricEntryColor.ToDescription().Equals(colorTitle, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Both bounds are inclusive: x is the minimum price and y is the maximum, and one matching
    /// fabric is enough.
    /// </summary>
    public bool IsContainPrice(Vector2 priceRange)
    {
        return Fabrics.Any(x => x.storePrice >= priceRange.x && x.storePrice <= priceRange.y);
    }

    /// <summary>
    /// Compares the integer category with the inclusive range [x, y].
    /// </summary>
    public bool IsContainCategory(Vector2 sliderRange)
    {
        return category >= sliderRange.x && category <= sliderRange.y;
    }

    /// <summary>
    /// True when at least one fabric carries the flag. Any other tag value returns false.
    /// </summary>
    public bool IsContainTag(FabricTag tag)
    {
        switch (tag)
        {
            case FabricTag.New:
                return Fabrics.Find(x => x.IsNew) != null;
            case FabricTag.Hit:
                return Fabrics.Find(x => x.IsHit) != null;
            case FabricTag.Sale:
                return Fabrics.Find(x => x.IsSale) != null;
            case FabricTag.EasyClean:
                return Fabrics.Find(x => x.IsEasyClean) != null;
            default:
                return false;
        }
    }

    /// <summary>
    /// Lazily lists the distinct tags carried by any fabric, in the order Hit, New, Sale,
    /// EasyClean. An empty result is cached too, so it is not rebuilt later.
    /// </summary>
    [JsonIgnore] public List<FabricTag> ContainedTags
    {
        get
        {
            // If the cached list holds any tag more than once, it is discarded and rebuilt from
            // the fabrics.
            if (_containedTags != null && _containedTags.Count > 1)
            {
                if (_containedTags.FindAll(x => x == FabricTag.Hit).Count > 1 ||
                    _containedTags.FindAll(x => x == FabricTag.New).Count > 1 ||
                    _containedTags.FindAll(x => x == FabricTag.Sale).Count > 1 ||
                    _containedTags.FindAll(x => x == FabricTag.EasyClean).Count > 1)
                    _containedTags = null;
            }

            if (_containedTags == null)
            {
                _containedTags = new List<FabricTag>();
                if (Fabrics.Find(x => x.IsHit) != null && !_containedTags.Contains(FabricTag.Hit))
                    _containedTags.Add(FabricTag.Hit);
                if (Fabrics.Find(x => x.IsNew) != null && !_containedTags.Contains(FabricTag.New))
                    _containedTags.Add(FabricTag.New);
                if (Fabrics.Find(x => x.IsSale) != null && !_containedTags.Contains(FabricTag.Sale))
                    _containedTags.Add(FabricTag.Sale);
                if (Fabrics.Find(x => x.IsEasyClean) != null && !_containedTags.Contains(FabricTag.EasyClean))
                    _containedTags.Add(FabricTag.EasyClean);
            }

            return _containedTags;
        }
    }
}
