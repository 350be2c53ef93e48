/*
 * Fetches files by URL with a local cache under Unity's default cache folder and can decode them
 * into textures. A lazily created singleton lives on its own GameObject, which survives scene
 * loads. The texture and coroutine entry points wrap the async file loader. That loader reads from
 * the cache unless a download is forced, can save downloads, and reports back on the main thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Networking;

namespace SDK.Tools.AssetBundleLoader
{
    public class AssetBundleLoader : MonoBehaviour
    {
        public enum DownloadMethod
        {
        }

        private static AssetBundleLoader _instance;

        public static AssetBundleLoader instance
        {
            get
            {
                // The first access creates a GameObject, so it has to happen on the main thread.
                if (_instance == null)
                {
                    _instance = new GameObject(nameof(AssetBundleLoader)).AddComponent<AssetBundleLoader>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        public static string LocalCachePath => Caching.defaultCache.path;

        public static string GetFullPath(string relativePath)
        {
            // Leading slashes are stripped because Path.Combine would otherwise return a rooted
            // second path on its own; /img/a.png therefore becomes img/a.png under the cache
            // folder.
            return Path.Combine(LocalCachePath, relativePath.TrimStart('/', '\\'));
        }

        public IEnumerator LoadTexture(string url, string localPath, bool saveToCache, bool forceDownload,
            Action<Texture2D> onLoaded, bool logErrors, TextureStorage owner)
        {
            byte[] loadedBytes = null;
            // Waits for the file loader to finish before decoding, and the callback only captures
            // the bytes.
            yield return LoadFile(url, localPath, saveToCache, forceDownload, (bytes, path) => loadedBytes = bytes, logErrors);
            Texture2D texture = null;
            if (loadedBytes != null)
            {
                texture = new Texture2D(2, 2) { name = Path.GetFileName(localPath) };
                texture.LoadImage(loadedBytes);
                // The owner keeps the raw bytes of the decoded image. A failed load leaves the
                // texture null, and that null is passed to onLoaded.
                if (owner != null)
                {
                    owner.Data = loadedBytes;
                }
            }

            onLoaded?.Invoke(texture);
        }

        public IEnumerator LoadFile(string url, string relativePath, bool saveToCache, bool forceDownload,
            Action<byte[], string> onLoaded, bool logErrors)
        {
            // Exposes the async loader to coroutines by yielding until its task completes.
            return LoadFileAsync(url, relativePath, saveToCache, forceDownload, onLoaded, logErrors).AsIEnumerator();
        }

        public async Task LoadFileAsync(string url, string relativePath, bool saveToCache, bool forceDownload,
            Action<byte[], string> onLoaded, bool logErrors)
        {
            var fullPath = GetFullPath(relativePath);
            byte[] bytes = null;
            // A cached copy is used unless forceDownload is set, and the cache read is
            // synchronous.
            if (!forceDownload && File.Exists(fullPath))
            {
                bytes = File.ReadAllBytes(fullPath);
            }
            else
            {
                using (var request = UnityWebRequest.Get(url))
                {
                    await request.SendWebRequest();
                    // A failed request leaves bytes null, and the error is logged only when
                    // logErrors is set.
                    if (request.isNetworkError || request.isHttpError)
                    {
                        if (logErrors)
                        {
                            Debug.LogError($"{url}: {request.error}");
                        }
                    }
                    else
                    {
                        bytes = request.downloadHandler.data;
                        // Only fresh downloads are written to the cache, with their folders
                        // created first.
                        if (saveToCache)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                            File.WriteAllBytes(fullPath, bytes);
                        }
                    }
                }
            }

            // Callbacks run on the main thread. They get the cache path only together with data,
            // and null for both on failure.
            await UniTask.SwitchToMainThread();
            onLoaded?.Invoke(bytes, bytes == null ? null : fullPath);
        }
    }
}
