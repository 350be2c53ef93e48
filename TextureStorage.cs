/*
 * Holds one image's description (Path, an optional remote Url, an MD5 hash and an ImageQuality),
 * which is serialized to JSON, together with the runtime Texture2D, Sprite and raw bytes, which
 * are not. An image comes from one of three places: a local file resolved under
 * SessionInfo.LocalCachePath, a download through AssetBundleLoader when a Url is set, or a
 * rescaled copy of a source texture written to disk as JPG. LoadTexture chooses among these by
 * comparing the stored hash with the MD5 of the file on disk. LoadSprite builds on LoadTexture and
 * crops the texture according to Quality. IsLoading is shared by the coroutines, so a second
 * caller waits instead of starting a parallel download, and a static list records which downloads
 * finished during one update pass.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Utility;
using FileExtension;
using Newtonsoft.Json;
using SDK.Tools.AssetBundleLoader;
using Session;
using UniRx.Async;
using Object = System.Object;

[Serializable]
public class TextureStorage
{
    /// <summary>
    /// Static and shared by every instance: it holds the MD5 of full URL plus Path for each texture
    /// DownloadTexture has finished since initDownloadsHashList last ran. The two FORCE_BUT_CHECK
    /// modes read it, so it must be non-null when they are used.
    /// </summary>
    [JsonIgnore] private static List<string> downloadedTexturesOnUpdateBaseStep = new List<string>();


    /// <summary>
    /// Matched as a substring anywhere in Url, so GetFullUrl treats any Url containing it as
    /// already absolute.
    /// </summary>
    [JsonIgnore] private const string http = "http";

    /// <summary>
    /// Either an absolute address or a part that GetFullUrl joins onto SessionInfo.ContentUrl. Null
    /// or empty means the image is local only, which is also what lets GenerateFromTexture write
    /// it.
    /// </summary>
    public string Url;

    /// <summary>
    /// Relative to SessionInfo.LocalCachePath unless IsFullPath accepts it; GetFullPath resolves
    /// it.
    /// </summary>
    public string Path;

    /// <summary>
    /// Raw image bytes, kept out of JSON; isBrokenSourceFile inspects them, and most paths compute
    /// hash from them.
    /// </summary>
    [JsonIgnore]
    public byte[] Data;

    /// <summary>
    /// MD5 of the image bytes. LoadTexture compares it with the file on disk, and a null or empty
    /// value means any existing file is accepted.
    /// </summary>
    public string hash;

    public ImageQuality Quality;


    /// <summary>
    /// True for null data, fewer than 8 bytes, or a first byte other than 255 or 137; LoadSprite
    /// uses it to stop retrying.
    /// </summary>
    [JsonIgnore]
    public bool isBrokenSourceFile
    {
        get
        {
            if (Data == null || Data.Length < 8)
                return true;
            if (Data[0] != 255 && Data[0] != 137)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Needs a texture of at least 1x1; unloading the texture makes this false again.
    /// </summary>
    [JsonIgnore]
    public bool IsReadyToUse => Texture != null && Texture.width >= 1 && Texture.height >= 1;

    /// <summary>
    /// Set while a download runs; the loading coroutines wait on it, yielding one frame per check.
    /// </summary>
    [JsonIgnore]
    public bool IsLoading { get; private set; }

    [JsonIgnore]
    public Texture2D Texture { get; private set; }

    [JsonIgnore]
    public Sprite Sprite { get; private set; }

    public TextureStorage()
    {
    }

   
    /// <summary>
    /// Builds a square variant from a source texture: isSquare true gives, for example, 1024x1024
    /// for HQ. The result is encoded as JPG and hashed, Url and Path both get the given path, and
    /// nothing is written to disk.
    /// </summary>
    public TextureStorage(Texture2D original, string _path, ImageQuality quality, bool write)
    {
        this.Path = _path;
        Url = _path;
        this.Quality = quality;
        this.GenerateFromTextureOverwrite(original, true);
        this.Data = Texture.EncodeToJPG();
        hash = Crypto.getMD5(this.Data);


    }

    public  async UniTask LoadingTextureAsync(string path, ImageQuality quality, Texture2D original, bool isAddBlur = false)
    {
        // Url is cleared first because GenerateFromTexture returns early when Url is non-empty.
        Url = null;
        Path = path.Replace("//", "/").Replace("\\", "/");
        Quality = quality;
        
        // An existing file wins and is loaded in the source's format, or ARGB32 without a source;
        // otherwise a rescaled or blurred copy is generated and written to disk.
        if (System.IO.File.Exists(Path))
        {
            TextureLoadedData textureLoadedData = await FileUtility.LoadTextureAsync(path,
                original == null ? TextureFormat.ARGB32 : original.format);
            Texture = textureLoadedData.Texture;
        }
        else
        {
             GenerateFromTexture(original, isAddBlur);
        }


        // In both cases the bytes are read back from the resolved path, so Data and hash match the
        // file on disk rather than a fresh encode.
        Data = await FileUtility.ReadFileBytesAsync(GetFullPath());
        
        hash = Crypto.getMD5(Data);
        // Stripping the cache prefix makes Path and Url relative: "C:/cache/img/a.jpg" with cache
        // "C:/cache/" becomes "img/a.jpg".
        Path = path.Replace(SessionInfo.LocalCachePath, "").Replace("\\", "/");
        Url = Path;
    }

    /// <summary>
    /// In-memory variant: rescales or blurs original without touching Url, Path or the disk, then
    /// encodes the result as JPG and hashes it.
    /// </summary>
    public async UniTask LoadingTextureAsync(ImageQuality quality, Texture2D original, bool isAddBlur = false)
    {
        Quality = quality;

        if (isAddBlur)
        {
            DownscaleWithBlur(original);
        }
        else
            RescaleTexture(original, Quality);


        Data = Texture.EncodeToJPG();
        hash = Crypto.getMD5(Data);
    }

    /// <summary>
    /// Only records where the image lives; nothing is loaded until LoadTexture or DownloadTexture
    /// runs.
    /// </summary>
    public TextureStorage(string url, string path, ImageQuality quality)
    {
        Url = url;
        Path = path.Replace("//", "/").Replace("\\", "/");
        Quality = quality;

    }

    /// <summary>
    /// Копирует инфу. Не грузит. Просто копирует инфу. Паковка работает по ней.
    /// </summary>
    /// <param name="textureStorage"></param>
    public TextureStorage(TextureStorage textureStorage)
    {
        Url = textureStorage.Url;
        Path = textureStorage.Path;
        Quality = textureStorage.Quality;
    }

    /// <summary>
    /// Loads synchronously; the loader fills Data through its out parameter.
    /// </summary>
    public TextureStorage(string path, ImageQuality quality)
    {
        Url = null;
        Path = path.Replace("//", "/").Replace("\\", "/");
        Quality = quality;
        Texture = FileUtility.LoadTexture(path, out Data);
    }


    public async UniTask LoadingTextureAsync(string path, ImageQuality quality)
    {
        Url = null;
        Path = path.Replace("//", "/").Replace("\\", "/");
        Quality = quality;

        TextureLoadedData textureLoadedData = await FileUtility.LoadTextureAsync(path);
        Texture = textureLoadedData.Texture;
    }

    /// <summary>
    /// When Path exists as a file, it is loaded in the source's format and nothing is generated;
    /// otherwise GenerateFromTexture rescales original and writes the JPG.
    /// </summary>
    public TextureStorage(Texture2D original, string path, ImageQuality quality)
    {
        Url = null;

        Path = path.Replace("//", "/").Replace("\\", "/");
        Quality = quality;

        if (File.Exists(Path))
        {
            Debug.LogWarningFormat("Generating for {0} Quality {1} ", path, quality.ToString());
            Texture = FileUtility.LoadTexture(path, out Data, original == null ? TextureFormat.ARGB32 : original.format);
            return;
        }


        GenerateFromTexture(original);
    }

    #region GetPathMethod

    /// <summary>
    /// Returns null when there is no Url. A Url without "http" is cleaned by NetworkValues.ClearUrl
    /// and appended to SessionInfo.ContentUrl as an absolute URI; a Url that already contains
    /// "http" is returned as it is.
    /// </summary>
    public string GetFullUrl()
    {

        if (Url == null)
        {
            return null;
        }

        string fullUrl = Url;

        if (!fullUrl.Contains(http))
        {
            string url = fullUrl;
            NetworkValues.ClearUrl(ref url);
            fullUrl = new Uri(SessionInfo.ContentUrl).Append(url).AbsoluteUri;
        }


        return fullUrl;
    }

    /// <summary>
    /// Normalizes separators, then prefixes SessionInfo.LocalCachePath unless IsFullPath accepts
    /// Path. Example: "/img/a.jpg" with cache "C:/cache/" becomes "C:/cache/img/a.jpg", because
    /// exactly one slash is kept at the join.
    /// </summary>
    public string GetFullPath()
    {
        string fullPath = Path.Replace("//", "/").Replace("\\", "/");

        if (!IsFullPath(Path))
            fullPath = SessionInfo.LocalCachePath.TrimEnd('/') + "/" + fullPath.TrimStart('/');


        return fullPath;
    }

    #endregion

    /// <summary>
    /// Runs the LoadTexture coroutine to completion, then re-encodes the texture as JPG, so Data
    /// and hash describe the encoded copy, not the file bytes.
    /// </summary>
    public IEnumerator FillData()
    {
        yield return LoadTexture();
        Data = Texture.EncodeToJPG();
        hash = Crypto.getMD5(Data);
    }

    /// <summary>
    /// An empty hash makes LoadTexture accept whatever file exists at the path.
    /// </summary>
    public void ClearData()
    {
        Data = null;
        hash = "";
    }

    /// <summary>
    /// Copies only Url, Path and Quality; the clone starts with no texture, sprite, data or hash.
    /// </summary>
    public TextureStorage Clone()
    {
        return new TextureStorage(this);
    }

    /// <summary>
    /// Считает оригинал текстуры, сжимает в Texture, сохраняет в файл (и удаляет старый), ставит Texture на место.
    /// </summary>
    /// <param name="original"></param>
    /// <param name="isAddBlur"></param>
    public void GenerateFromTexture(Texture2D original, bool isAddBlur = false)
    {
        // Remote images are never generated locally, and an existing file is never replaced.
        if (!string.IsNullOrEmpty(Url))
            return;

        if (File.Exists(GetFullPath()))
            return;

        if (isAddBlur)
            DownscaleWithBlur(original);
        else
            RescaleTexture(original, Quality);
        // Encodes the freshly scaled Texture and writes it to the resolved path.
        FileUtility.WriteFile(GetFullPath(), Texture.EncodeToJPG(), true);
    }

    /// <summary>
    /// Прицип понижения качества. Без сторонних библиотек.
    /// </summary>
    /// <param name="original"></param>
    private void DownscaleWithBlur(Texture2D original)
    {
        if (original == null) { return; }
        // Halves each side with truncation, so 1001x751 becomes 500x375, after a Blur call with
        // argument 2.
        float x = original.width / 2f;
        float y = original.height / 2f;
        this.Texture = TexturesUtilities.ScaleBilinear(TexturesUtilities.Blur(original, 2), (int)x, (int)y);
        Texture.Apply();
    }

    /// <summary>
    /// Like RescaleTexture but public and optionally square; it neither checks Url nor writes a
    /// file.
    /// </summary>
    public void GenerateFromTextureOverwrite(Texture2D original, bool isSquare = false)
    {
        RescaleTexture(original, this.Quality, isSquare);
    }

    /// <summary>
    /// По выбранному quality Level генерит картинку под нужный квалити левел.
    /// квадратная только в одном случае - при вызове generate where isSquare
    /// </summary>
    /// <param name="original"></param>
    /// <param name="quality"></param>
    private void RescaleTexture(Texture2D original, ImageQuality quality, bool isSquare = false)
    {
        // isDensed marks the LowArt case, which blurs before scaling.
        bool isDensed = false;
        if (original == null)
            return;

        float width = original.width;
        float height = original.height;

        // Sets the target size per quality. For a 2000x1000 source, HQ gives 1538x769 after the
        // int casts below, MQ gives 1000x500 and LQ gives 500x250; with isSquare, HQ, MQ and LQ
        // become fixed 1024, 512 and 256 squares.
        switch (quality)
        {
            case ImageQuality.HQ:
                width = isSquare ? 1024 : width / 1.3f;
                height = isSquare ? 1024 : height / 1.3f;
                break;
            case ImageQuality.MQ:
                width = isSquare ? 512 : width / 2;
                height = isSquare ? 512 : height / 2;
                break;
            case ImageQuality.LQ:
                width = isSquare ? 256 : width / 4;
                height = isSquare ? 256 : height / 4;
                break;
            // LowArt uses quarter size, or half size when isSquare, and blurs.
            case ImageQuality.LowArt:
                width = isSquare ? width / 2 : width / 4;
                height = isSquare ? height / 2 : height / 4;
                isDensed = true;
                break;
            // MidArt always halves both sides and ignores isSquare.
            case ImageQuality.MidArt:
                width /= 2;
                height /= 2;
                break;
            // MipMap uses a sixth of each side, with mipmaps enabled and trilinear filtering, so
            // 1200x600 gives 200x100. It returns early and skips the common scaling below.
            case ImageQuality.MipMap:
                Texture = new Texture2D(original.width / 6, original.height / 6, original.format, true);
                Texture.SetPixels(TexturesUtilities.ScaleBilinear(original, original.width / 6, original.height / 6).GetPixels());
                Texture.mipMapBias = 0f;
                Texture.filterMode = FilterMode.Trilinear;
                Texture.requestedMipmapLevel = 6;
                Texture.Apply();
                DebugSetNameTextureByPath();
                return;
            // Other qualities keep the source size. This assignment is then replaced by the
            // scaling below, which runs with the unchanged width and height.
            default:
                Texture = original;
                DebugSetNameTextureByPath();
                
                break;
        }

        if (isDensed)
        {
            // Portrait sources go through ScaleTexture; landscape and square ones go through
            // ScaleBilinear.
            if (original.width < original.height)
                Texture = TexturesUtilities.ScaleTexture(TexturesUtilities.Blur(original, 2), (int)width, (int)height);
            else
                Texture = TexturesUtilities.ScaleBilinear(TexturesUtilities.Blur(original, 2), (int)width, (int)height);
        }
        else if (original.width < original.height)
            Texture = TexturesUtilities.ScaleTexture(original, (int) width, (int) height);
        else
        {
            Texture = TexturesUtilities.ScaleBilinear(original, (int) width, (int) height);
        }


        // Apply uploads the scaled pixels to the GPU.
        Texture.Apply();
        DebugSetNameTextureByPath();
    }


    #region Loader

    /// <summary>
    /// Одновременно загружает Sprite и Texture.
    /// В случае ошибки Texture останется, Sprite станет null
    /// </summary>
    /// <param name="result">result (texture, sprite)</param>
    /// <returns></returns>
    public IEnumerator Load(Action<Texture2D, Sprite> result)
    {
        // The texture is loaded first because the sprite is cut from it; result still receives the
        // texture when sprite creation gives null.
        yield return LoadTexture();
        yield return LoadSprite();

        result(Texture, Sprite);
    }

    /// <summary>
    /// Starts a fresh record for a new update pass; the FORCE_BUT_CHECK modes of DownloadTexture
    /// need this list to be non-null.
    /// </summary>
    public static void initDownloadsHashList()
    {
        if (downloadedTexturesOnUpdateBaseStep != null)
            downloadedTexturesOnUpdateBaseStep.Clear();
        downloadedTexturesOnUpdateBaseStep = new List<string>();
    }

    /// <summary>
    /// Clears the record and leaves it null.
    /// </summary>
    private static void deinitDownloadsHashList()
    {
        if (downloadedTexturesOnUpdateBaseStep != null)
            downloadedTexturesOnUpdateBaseStep.Clear();
        downloadedTexturesOnUpdateBaseStep = null;
    }

    /// <summary>
    /// NONE downloads only when the file is missing. FORCE_BUT_CHECK_COMPLETED_DOWNLOADS downloads
    /// whenever this URL and path are not in the record. The AND_HASH variant also downloads when
    /// the entry is recorded but an existing file's MD5 differs from a non-empty hash. FORCE always
    /// downloads.
    /// </summary>
    public enum DownloadForceType
    {
        NONE,
        FORCE_BUT_CHECK_COMPLETED_DOWNLOADS,
        FORCE_BUT_CHECK_COMPLETED_DOWNLOADS_AND_HASH,
        FORCE
    }

    public IEnumerator DownloadTexture(
        DownloadForceType force = DownloadForceType.NONE
    )
    {
        string fullUrl = GetFullUrl();
        string fullpath = GetFullPath();
        bool isDownload = false;

        bool needDownloadIfFileExist = false;
        bool neeDownloadWithHashComparisonIfFileExist = false;
        bool willDownloadForceSpecially = false;
        // Key into the shared record, combining the full URL and Path, so one path fetched from
        // two URLs counts separately.
        string pathHash = Crypto.getMD5(fullUrl + Path);
        switch (force)
        {
            case DownloadForceType.NONE:
                needDownloadIfFileExist = !File.Exists(fullpath);
                break;
            case DownloadForceType.FORCE_BUT_CHECK_COMPLETED_DOWNLOADS:
                isDownload = !downloadedTexturesOnUpdateBaseStep.Contains(pathHash);
                break;
            case DownloadForceType.FORCE_BUT_CHECK_COMPLETED_DOWNLOADS_AND_HASH:
                neeDownloadWithHashComparisonIfFileExist = !downloadedTexturesOnUpdateBaseStep.Contains(pathHash);
                if (!neeDownloadWithHashComparisonIfFileExist && !string.IsNullOrEmpty(hash))
                {
                    if (File.Exists(fullpath))
                    {
                        string fileHash = Crypto.getMD5(File.ReadAllBytes(fullpath));
                        neeDownloadWithHashComparisonIfFileExist = hash != fileHash;
                    }
                }
                break;

            case DownloadForceType.FORCE:
                willDownloadForceSpecially = true;
                break;
        }

        // Non-short-circuit ORs; the switch sets at most one of these flags.
        if (needDownloadIfFileExist | isDownload | neeDownloadWithHashComparisonIfFileExist | willDownloadForceSpecially)
        {
            IsLoading = true;

            // The texture handed to the callback is not stored on this object, so Texture stays
            // unchanged.
            yield return AssetBundleLoader.instance.LoadTexture(fullUrl, this.Path, true, false,
                (texture) =>
                {
                    IsLoading = false;
                },
                false, null);
            
            // The key is recorded after the attempt with no success check, so later
            // FORCE_BUT_CHECK calls skip this texture.
            if (!downloadedTexturesOnUpdateBaseStep.Contains(pathHash)) downloadedTexturesOnUpdateBaseStep.Add(pathHash);

            IsLoading = false;
        }
    }

    /// <summary>
    /// Callback variant: reuses a ready texture; otherwise it decodes the local file through
    /// LoaderImage or downloads through AssetBundleLoader, both asynchronously.
    /// </summary>
    public void LoadTexture(Action<Texture2D> result, bool isMimMap)
    {
        if (IsReadyToUse)
        {
            result?.Invoke(Texture);
            return;
        }

        if (File.Exists(GetFullPath()))
        {
            LoaderImage.StartLoad(GetFullPath(), newTexture =>
            {
                Texture = newTexture;
                result?.Invoke(Texture);
            }, isMimMap);
        }
        else
        {
            // In this branch the file is known to be missing, so the test reduces to Texture being
            // null or Url being set. If neither holds, result is never invoked.
            if (Texture == null || (!File.Exists(GetFullPath()) && !string.IsNullOrEmpty(Url)))
            {
                AssetBundleLoader.instance.StartCoroutine(AssetBundleLoader.instance.LoadTexture(GetFullUrl(), Path, true, false, loadedTexture =>
                {
                    Texture = loadedTexture;
                    if (loadedTexture == null)
                    {
                        Debug.LogError("Loaded texture is null " + Path);
                    }

                    result?.Invoke(Texture);
                }, true, null));
            }
        }
    }

    /// <summary>
    /// Waits for any running download and reuses an existing sprite. Otherwise it repeats
    /// LoadTexture until the texture is usable; if Data fails isBrokenSourceFile after a pass, it
    /// logs and reports the current, possibly null, sprite.
    /// </summary>
    public IEnumerator LoadSprite(Action<Sprite> result = null)
    {
        while (IsLoading)
            yield return null;

        if (Sprite != null)
        {
            result?.Invoke(Sprite);
            yield break;
        }

        while (!IsReadyToUse)
        {
            yield return LoadTexture();

            if (isBrokenSourceFile)
            {
                UnityEngine.Debug.LogWarning(System.IO.Path.GetFileName(Path) + " " + Url + " contains broken image (maybe partional download or error string)");
                result?.Invoke(Sprite);
                yield break;
            }
        }



        if (Sprite == null)
        {
            switch (Quality)
            {
                // Art cuts a band two thirds of the width tall, centred vertically: 900x800 gives
                // height 600 at y 100, while 900x500 is clamped to the full height of 500 at y 0.
                case ImageQuality.Art:
                    int size1 = (int)(Texture.width / 3f * 2f);
                    int y = (Texture.height - size1) / 2;

                    if (size1 > Texture.height)
                    {
                        size1 = Texture.height;
                        y = 0;
                    }

                    Sprite = Sprite.Create(Texture, new Rect(0, y, Texture.width, size1), new Vector2(Texture.width / 2f, Texture.height / 2f), 100);
                    break;
                case ImageQuality.MetalMap:
                    Sprite = Sprite.Create(Texture, new Rect(0, 0, Texture.width, Texture.height), new Vector2(0, 0), 100);
                    break;
                case ImageQuality.FullSize:
                    Sprite = Sprite.Create(Texture, new Rect(0, 0, Texture.width, Texture.height), new Vector2(0, 0), 100);
                    break;
                // Collage sets repeat wrapping and takes a fixed 256x256 rect from the corner,
                // whatever the texture size.
                case ImageQuality.Collage:
                    Texture.wrapMode = TextureWrapMode.Repeat;
                    Sprite = Sprite.Create(Texture, new Rect(0, 0, 256, 256), new Vector2(0, 0), 100);
                    break;
                // The default cuts the largest centred square: 800x600 gives a 600x600 rect at x
                // 100.
                default:
                    int x = 0;
                    int y1 = 0;

                    if (Texture.width < Texture.height)
                    {
                        y1 = (Texture.height - Texture.width) / 2;
                    }

                    if (Texture.height < Texture.width)
                    {
                        x = (Texture.width - Texture.height) / 2;
                    }

                    int size = Texture.width > Texture.height ? Texture.height : Texture.width;
                    Sprite = Sprite.Create(Texture, new Rect(x, y1, size, size), new Vector2(Texture.width / 2f, Texture.height / 2f), 100);
                    break;
            }
        }
        // The name records quality and rect size, for example "LQ  600 x 600".
        if (Sprite != null) Sprite.name = $"{Quality}  {Sprite.rect.width} x {Sprite.rect.height}";


        result?.Invoke(Sprite);
        yield return null;
    }

    /// <summary>
    /// Synchronous counterpart: adopts the given texture as Texture and applies the same crop
    /// rules, with no loading and no broken-data check. An existing Sprite is returned unchanged.
    /// </summary>
    public void LoadSprite(Texture2D texture, Action<Sprite> result)
    {
        Texture = texture;

        if (Sprite != null)
        {
            result?.Invoke(Sprite);
            return;
        }

        if (Sprite == null)
        {
            switch (Quality)
            {
                case ImageQuality.Art:
                    int size1 = (int)(texture.width / 3f * 2f);
                    int y = (texture.height - size1) / 2;

                    if (size1 > texture.height)
                    {
                        size1 = texture.height;
                        y = 0;
                    }

                    Sprite = Sprite.Create(texture, new Rect(0, y, texture.width, size1), new Vector2(texture.width / 2f, texture.height / 2f), 100);
                    break;
                case ImageQuality.MetalMap:
                    Sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                    break;
                case ImageQuality.FullSize:
                    Sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
                    break;
                case ImageQuality.Collage:
                    texture.wrapMode = TextureWrapMode.Repeat;
                    Sprite = Sprite.Create(texture, new Rect(0, 0, 256, 256), new Vector2(0, 0), 100);
                    break;
                default:
                    int x = 0;
                    int y1 = 0;

                    if (texture.width < texture.height)
                    {
                        y1 = (texture.height - texture.width) / 2;
                    }

                    if (texture.height < texture.width)
                    {
                        x = (texture.width - texture.height) / 2;
                    }

                    int size = texture.width > texture.height ? texture.height : texture.width;

                    Sprite = Sprite.Create(texture, new Rect(x, y1, size, size), new Vector2(texture.width / 2f, texture.height / 2f), 100);
                    break;
            }
        }

        result?.Invoke(Sprite);
    }

    /// <summary>
    /// Обязателен Url FullPath. Исходя из данных - облачной или не облачной картинки, грузит её либо по URL, либо просто с ROM.
    /// Грузит Texture.
    ///
    ///  uses
    ///   SessionInfo.LocalCachePath,
    ///   FileUtility.ReadFileBytesAsync (файл, создать если нет)
    ///   FileUtility.LoadTextureAsync (грузит байты в текстуру)
    ///   AssetBundleLoader.AssetBundleLoader.instance.LoadTexture)
    /// </summary>
    /// <returns></returns>
    public IEnumerator LoadTexture(Action<Texture2D> result = null)
    {
        // Waiting here keeps a second caller from starting a parallel download.
        while (IsLoading)
            yield return null;

        string newhash = null;
        string path = GetFullPath();
        bool fileExists = File.Exists(path);

        // The file is hashed only when a hash is stored; with hash null, newhash stays null and
        // the two compare equal.
        if (hash != null && fileExists)
        {
            var file = FileUtility.ReadFileBytesAsync(path);
            yield return file.ToCoroutine();
            var crypto = Crypto.getMD5Async(file.Result);
            yield return crypto.ToCoroutine();

            newhash = crypto.Result;
        }

        // A ready texture is reused only when the file matches hash or there was nothing to
        // compare.
        if (IsReadyToUse && hash == newhash)
        {
            DebugSetNameTextureByPath();
            result?.Invoke(Texture);
            yield break;
        }

        // The local file is decoded when it matches hash or no hash is stored, and isFileIsImage
        // accepts it; Data is taken from the loader's result.
        var isImage = Assets.Scripts.Utility.FileUtility.isFileIsImage(path);
        if ((hash == newhash || string.IsNullOrEmpty(hash)) && fileExists && isImage)
        {
            var texture = Assets.Scripts.Utility.FileUtility.LoadTextureAsync(this.GetFullPath());
            yield return texture.AsIEnumerator();
            this.Texture = texture.Result.Texture;
            this.Data = texture.Result.Data;
        }

        else if (!string.IsNullOrEmpty(Url))
        {
            // Otherwise a non-empty Url triggers a download, and IsLoading holds off other callers
            // until it ends. With neither a usable file nor a Url, Texture stays as it was.
            IsLoading = true;

            yield return AssetBundleLoader.instance.LoadTexture(GetFullUrl(), Path, true, false, loadedTexture =>
            {
                Texture = loadedTexture;
                if (loadedTexture == null)
                {
                    Debug.LogWarning("Loaded texture is null " + Path);
                }

                IsLoading = false;
            }, true, this);

            IsLoading = false;
        }

        // FullSize textures get Apply(true), which also regenerates mipmaps.
        if (Quality.Equals(ImageQuality.FullSize))
        {
            if (Texture != null)
                Texture.Apply(true);
        }

        // Cleared on every path so that waiting coroutines resume.
        IsLoading = false;

        DebugSetNameTextureByPath();
        result?.Invoke(Texture);
    }

    /// <summary>
    /// Destroys the Unity object, then drops the reference, so IsReadyToUse becomes false and the
    /// next load starts over.
    /// </summary>
    public void UnloadTexture()
    {
        if (Texture == null)
            return;
        UnityEngine.Object.Destroy(Texture);
        Texture = null;
    }

    /// <summary>
    /// Only the sprite is destroyed here; its texture is left alone.
    /// </summary>
    public void UnloadSprite()
    {
        if (Sprite == null)
            return;
        UnityEngine.Object.Destroy(Sprite);
        Sprite = null;
    }

    /// <summary>
    /// Texture first, then sprite.
    /// </summary>
    public void Unload()
    {
        UnloadTexture();
        UnloadSprite();
    }

    /// <summary>
    /// The 1x1 texture is a placeholder; LoadImage resizes it to the decoded image.
    /// </summary>
    public void LoadTextureRAM(byte[] contents)
    {
        Texture = new Texture2D(1, 1);
        DebugSetNameTextureByPath();
        Texture.LoadImage(contents);
    }

    #endregion


    private void DebugSetNameTextureByPath()
    {
    }

    /// <summary>
    /// Treats a path as full only when it is non-blank, has no invalid path characters, is rooted,
    /// has a root that is not a bare separator, and contains ":/" or ":\". "C:/a/b.jpg" passes,
    /// while "/home/a.jpg" or "img/a.jpg" fails and gets the cache prefix in GetFullPath.
    /// </summary>
    public static bool IsFullPath(string path)
    {
        return !string.IsNullOrWhiteSpace(path)
               && path.IndexOfAny(System.IO.Path.GetInvalidPathChars().ToArray()) == -1
               && System.IO.Path.IsPathRooted(path)
               && !System.IO.Path.GetPathRoot(path).Equals(System.IO.Path.DirectorySeparatorChar.ToString(),
                   StringComparison.Ordinal)
               && (path.Contains(":/") || path.Contains(":\\"));
    }
}
