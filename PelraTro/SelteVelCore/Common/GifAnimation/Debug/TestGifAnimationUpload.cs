/*
 * Debug component that starts an endless loop on Awake: it reads a GIF from a local path, decodes
 * it into gifAnimationRawImage, starts playback with a one-second pause after each cycle, then
 * repeats after one second. LoadFile instead fetches the server list through
 * GifAnimationDataContainer and loads one named animation.
 */
using PelraTro.SelteVelCore.Common.GifAnimation;
using UniRx.Async;
using System;
using System.IO;
using UnityEngine;

namespace PelraTro.SelteVelCore.Common.GifAnimation.Debug
{
    public class TestGifAnimationUpload : MonoBehaviour
    {
        public GifAnimationRawImage gifAnimationRawImage;

        private bool switchImage;

        private void Awake()
        {
            Remake();
        }

        private void DebugReadGifData()
        {
        }

        private async void LoadFile()
        {
            GifAnimationDataContainer dataContainer = new GifAnimationDataContainer();
            await dataContainer.LoadListFilesAsync();
            // LoadListFilesAsync must finish first, since LoadData looks the name up in the index
            // it fills.
            var data = await dataContainer.LoadData("аккордеон");
            await gifAnimationRawImage.ReadGifData(data, "аккордеон");
            gifAnimationRawImage.PlayAnimation(1);

            await UniTask.Delay(3_000);
        }

        private async void Remake()
        {
            while (true)
            {
                string url = "";
                if (switchImage)
                {
                    url = @"G:\WorkingProjects\SelteVel\Temp\Gifs\Gif\New\без механизма.gif";
                }
                else
                {
                    url = @"G:\WorkingProjects\SelteVel\Temp\Gifs\Gif\New\без механизма.gif";
                }

                // The file name without extension becomes the sub-name used when naming the frame
                // textures.
                string fileName = Path.GetFileNameWithoutExtension(url);
                byte[] data = File.ReadAllBytes(url);
                await gifAnimationRawImage.ReadGifData(data, fileName);
                gifAnimationRawImage.PlayAnimation(1);

                await UniTask.Delay(1_000);
            }
        }
    }
}
