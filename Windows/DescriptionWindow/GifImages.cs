/*
 * Shows a row of GIF animations, one pooled GifAnimationRawImage per requested image name.
 * SetImages first makes the pool large enough and hides every slot. It then makes a quick pass
 * that replays slots already holding the right frames. A second, sequential pass loads the data
 * for each other slot, awaiting one image at a time. Cancellation is checked before each load and
 * again after the data arrives; when set, every slot is hidden and the method returns.
 */
using System;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Common.GifAnimation;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UniRx.Async;
using UnityEngine;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow
{
    public class GifImages : MonoBehaviour
    {
        [SerializeField]
        private Transform _rootImages;
        [SerializeField]
        private GifAnimationRawImage _gifAnimationRawPrefab;
        [SerializeField]
        private List<GifAnimationRawImage> _gifAnimationRaw = new List<GifAnimationRawImage>();

        /// <summary>
        /// Pause passed to PlayAnimation for each slot.
        /// </summary>
        private float delayAfterLoopSeconds = 2f;

        public async UniTask SetImages(string[] images, System.Threading.CancellationTokenSource cancellation)
        {
            // Grows the pool to images.Length. Slots left over from a longer earlier call stay in
            // the pool and remain hidden by DisableImages.
            AddEmptyImages(images);
            DisableImages();
            for (int i = 0; i < images.Length; i++)
            {
                var raw = _gifAnimationRaw[i];
                var imageName = images[i];

                // First pass: a slot that still holds this exact name with frames loaded plays at
                // once. Every other slot is cleared and shown empty until the second pass fills
                // it.
                if (raw.SubName == imageName && raw.IsLoadedFrames)
                { 
                    raw.Show();
                    raw.PlayAnimation(delayAfterLoopSeconds);
                }
                else
                {
                    raw.UnloadAllFrames();
                    raw.Show();
                }
            }

            int index = 0;
            while (index < images.Length)
            {
                if (cancellation.IsCancellationRequested)
                {
                    HideImages();
                    return;
                }

                var rawImage = _gifAnimationRaw[index];
                var imageName = images[index];

                // This pass compares names case-insensitively. A slot cleared in the first pass
                // has no frames, so it is reloaded here.
                if (!rawImage.SubName.Equals(imageName, StringComparison.CurrentCultureIgnoreCase) || !rawImage.IsLoadedFrames)
                {
                    rawImage.Show();
                    rawImage.UnloadAllFrames();
                    byte[] loadingData = await DataContainer.GifAnimationDataContainer.LoadData(imageName);
                    if (loadingData != null)
                    {
                        // Checked after the await so a cancelled request does not decode and show
                        // data for a stale list.
                        if (cancellation.IsCancellationRequested)
                        {
                            HideImages();
                            return;
                        }

                        await rawImage.ReadGifData(loadingData, imageName);
                        rawImage.Show();
                        rawImage.PlayAnimation(delayAfterLoopSeconds);
                
                    }
                    else
                    {
                        // No data for this name, so the slot stays hidden instead of showing an
                        // empty frame.
                        rawImage.Hide();
                    }
                }
                else
                {
                    rawImage.Show();
                }
                
                index++;
            }
        }

        public void HideImages()
        {
            foreach (var raw in _gifAnimationRaw)
            {
                // Slots can be destroyed with their objects, hence the null check.
                if (raw != null)
                {
                    raw.Hide();
                }
            }
        }

        /// <summary>
        /// Restarts playback for slots that are active and already have frames whenever this
        /// component is enabled again.
        /// </summary>
        private void OnEnable()
        {
            foreach (var gifAnimation in _gifAnimationRaw)
            {
                if (gifAnimation.gameObject.activeSelf)
                {
                    if (gifAnimation.IsLoadedFrames)
                    {
                        gifAnimation.PlayAnimation(delayAfterLoopSeconds);
                    }
                }
            }
        }

        private void AddEmptyImages(string[] images)
        {
            foreach (var s in images)
            {
                // Adds one slot per element while the pool is smaller, so the count ends at
                // images.Length, e.g. 2 existing slots and 5 names add 3.
                if (_gifAnimationRaw.Count < images.Length)
                {
                    _gifAnimationRaw.Add(_gifAnimationRawPrefab.CreateGameobject(_rootImages));
                }
            }
        }

        private void DisableImages()
        {
            if (_gifAnimationRaw != null)
            {
                foreach (var gifAnimation in _gifAnimationRaw)
                {
                    gifAnimation.Hide();
                }
            }
        }
    }
}
