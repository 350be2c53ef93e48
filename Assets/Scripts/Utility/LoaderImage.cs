/*
 * Loads an image file asynchronously and passes the texture to a callback, or null when the file
 * is missing.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public static class LoaderImage
    {
        public static async void StartLoad(string path, Action<Texture2D> onLoaded, bool isMipMap)
        {
            var loaded = await FileUtility.LoadTextureAsync(path);
            onLoaded?.Invoke(loaded.Texture);
        }
    }
}
