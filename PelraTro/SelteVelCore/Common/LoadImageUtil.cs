/*
 * Builds texture storages from URLs, naming the file inside a cache folder, and awaits their
 * loading to return the storage or its sprite.
 */
using System.IO;
using UniRx.Async;
using UnityEngine;

namespace PelraTro.SelteVelCore.Common
{
    public static class LoadImageUtil
    {
        public static TextureStorage CreateTextureStorageFromUrl(string url, string cacheFolder)
        {
            // Resolving against a placeholder base handles relative and absolute URLs alike and
            // drops any query, so img/a.png?x=1 gives a.png.
            var fileName = Path.GetFileName(new System.Uri(new System.Uri("http://localhost/"), url).AbsolutePath);
            return new TextureStorage(url, $"{cacheFolder}/{fileName}", ImageQuality.FullSize);
        }

        public static async UniTask<TextureStorage> LoadTextureStorageAsync(TextureStorage storage)
        {
            await storage.LoadTexture();
            return storage;
        }

        public static async UniTask<Sprite> LoadImageAsync(TextureStorage storage)
        {
            if (storage == null)
            {
                return null;
            }

            Sprite sprite = null;
            // The result is the sprite the callback last supplied, or null if the callback never
            // runs.
            await storage.Load((texture, loadedSprite) => sprite = loadedSprite);
            return sprite;
        }
    }
}
