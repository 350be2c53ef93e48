/*
 * Builds a fabric entry from an image on disk by loading it at full size into a texture storage
 * and giving it a local id.
 */
using System;
using System.IO;
using UniRx.Async;
using UnityEngine;

namespace PelraTro.SelteVelCore.Common
{
    public static class CreateLocalFabricsTool
    {
        private static int _lastLocalId;

        public static async UniTask<FabricEntry> CreateLocalFabric(Vector2 rapport, string pathToImage, Action<string> onProgress = null)
        {
            onProgress?.Invoke("Загрузка изображения");
            var fullSize = new TextureStorage();
            await fullSize.LoadingTextureAsync(pathToImage, ImageQuality.FullSize);
            return new FabricEntry
            {
                productId = --_lastLocalId,
                name = Path.GetFileNameWithoutExtension(pathToImage),
                textureApplyingSize = new Vector3(rapport.x, rapport.y, 0),
                texturesStorage = { [ImageQuality.FullSize] = fullSize },
            };
        }
    }
}
