/*
 * Decodes GIF bytes with System.Drawing and plays them as a looping sequence of Unity textures on
 * a RawImage. ReadGifData loads the image, reads its size and frame delay, shows frame 0 at once,
 * then turns every second frame into a Texture2D, converting pixels on pool threads in batches. A
 * CancellationTokenSource lets a newer load or UnloadAllFrames abandon an older one. PlayAnimation
 * cycles the finished frame list in a coroutine, and the component destroys the textures it
 * created on unload or reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UniRx.Async;
using FileExtension;
using UnityEngine;
using UnityEngine.UI;
using Image = System.Drawing.Image;
using Graphics = System.Drawing.Graphics;

namespace PelraTro.SelteVelCore.Common.GifAnimation
{
    public class GifAnimationRawImage : MonoBehaviour
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsLoadedFrames { get; private set; }
        public string SubName { get; private set; }

        public bool IsValid => rawImage != null && rawImage.texture != null;

        [SerializeField]
        private bool aspecRectToHeight;

        [SerializeField]
        private RawImage rawImage;

        private Image _gifImage;
        /// <summary>
        /// Sampling step: GetFrameAsync keeps frame indices 0, 2, 4 and so on, halving the number
        /// of textures.
        /// </summary>
        private const int PlayOnlyFrame = 2;

        private int _frameCount;
        private float _delay = 0.1f;
        private FrameDimension _frameDimension;
        private List<Texture2D> _framesTexture2Ds;
        private CancellationTokenSource _cancellationTask;

        public async UniTask ReadGifData(byte[] bytes, string subName = null)
        {
            if (bytes == null)
            {
                UnityEngine.Debug.LogError("GifAnimationRawImage.ReadGifData bytes == null");
                return;
            }

            // Clears the previous animation and cancels any load still running before the new one
            // starts.
            UnloadAllFrames();
            rawImage.texture = null;
            SubName = subName;

            _cancellationTask?.Cancel();
            _cancellationTask = new CancellationTokenSource();
            // The source is captured locally so the checks after each await still see whether this
            // load was superseded once the field points to a newer source.
            var cancellation = _cancellationTask;
            using (var ms = new MemoryStream(bytes))
            {
                IsLoadedFrames = false;
                _gifImage = Image.FromStream(ms);
                _frameDimension = new FrameDimension(_gifImage.FrameDimensionsList[0]);
                _frameCount = _gifImage.GetFrameCount(_frameDimension);
                UpdateInfo();

                await UniTask.SwitchToTaskPool();

                // Frame 0 is shown first so something is visible while the remaining frames are
                // converted.
                rawImage.texture = await GetFrame(0);
                var newListTexture = await GetFrameAsync();
                if (cancellation.IsCancellationRequested)
                {
                    // A superseded load destroys the textures it made instead of storing them.
                    newListTexture?.ForEach(Destroy);
                    return;
                }

                _framesTexture2Ds = newListTexture;

                await UniTask.SwitchToMainThread();

                if (cancellation.IsCancellationRequested)
                {
                    StopAllCoroutines();
                }

                // The separate frame 0 texture is destroyed once the list is ready, because the
                // list holds its own first frame.
                if (_framesTexture2Ds != null && _framesTexture2Ds.Count > 0)
                {
                    Destroy(rawImage.texture);
                    rawImage.texture = _framesTexture2Ds[0];
                }

                if (aspecRectToHeight)
                {
                    // Keeps the rect width and sets the height to match the GIF ratio: a 100 by 50
                    // GIF in a rect 200 wide gives a height of 100.
                    float coof = (float)Height / Width;
                    rawImage.rectTransform.sizeDelta = new Vector2(rawImage.rectTransform.sizeDelta.x, rawImage.rectTransform.sizeDelta.x * coof);
                }

                IsLoadedFrames = true;
            }
        }

        private void UpdateInfo()
        {
            _gifImage.SelectActiveFrame(_frameDimension, 0);
            var propItem = _gifImage.GetPropertyItem(0x5100);
            // Two value bytes are read as a little-endian count and multiplied by 10 to give
            // milliseconds: bytes 10 and 0 give 100 ms, so _delay becomes 0.1 seconds.
            var time = (propItem.Value[0] + propItem.Value[1] * 256) * 10;
            _delay = time / 1000f;

            Width = _gifImage.Width;
            Height = _gifImage.Height;
        }

        public void PlayAnimation(float delayAfterLoopSeconds = 0)
        {
            if (!IsLoadedFrames)
            {
                return;
            }

            if (gameObject.activeInHierarchy)
            {
                // Stopping first leaves only one playback coroutine running at a time.
                StopAllCoroutines();
                StartCoroutine(ShowGifFrames(rawImage, _framesTexture2Ds, _delay, delayAfterLoopSeconds));
            }
        }

        public void UnloadAllFrames()
        {
            SubName = "";
            IsLoadedFrames = false;
            _cancellationTask?.Cancel();
            StopAllCoroutines();
            if (_framesTexture2Ds != null)
            {
                foreach (var tex in _framesTexture2Ds)
                {
                    Destroy(tex);
                }

                _framesTexture2Ds.Clear();
            }

            rawImage.texture = null;
        }

        private IEnumerator ShowGifFrames(RawImage rawImage, List<Texture2D> frames, float delay, float delayAfterLoopSeconds = 0)
        {
            // Delays under 0.05 s, including 0, are raised to 0.05 s.
            if (delay < 0.05f)
            {
                delay = 0.05f;
            }

            while (frames != null && frames.Any())
            {
                // The list is copied each cycle so clearing it in UnloadAllFrames cannot disturb
                // iteration; a destroyed texture compares equal to null in Unity and ends the
                // coroutine.
                Texture2D[] toShow = frames.ToArray();
                for (int i = 0; i < toShow.Length; i++)
                {
                    Texture2D frame = toShow[i];
                    if (frame == null)
                    {
                        yield break;
                    }

                    rawImage.texture = frame;
                    yield return new WaitForSeconds(delay);
                }

                // The extra pause follows each full cycle; the loop then repeats as long as the
                // list has frames.
                yield return new WaitForSeconds(delayAfterLoopSeconds);
            }
        }

        private async UniTask<List<Texture2D>> GetFrameAsync()
        {
            PerformanceTools.StartWatch("LoadProjectSprite");
            _gifImage.SelectActiveFrame(_frameDimension, 0);

            var gifFrames = new List<Bitmap>(_frameCount);
            for (int i = 0; i < _frameCount; i++)
            {
                // Odd indices are skipped: 5 frames give 3 bitmaps, and _frameCount is then set to
                // that count.
                if (i % PlayOnlyFrame == 0)
                {
                    _gifImage.SelectActiveFrame(_frameDimension, i);
                    Bitmap frameImage = new Bitmap(_gifImage.Width, _gifImage.Height);
                    Graphics.FromImage(frameImage).DrawImage(_gifImage, Point.Empty);
                    gifFrames.Add(frameImage);
                }

                if (_cancellationTask.IsCancellationRequested)
                {
                    return null;
                }
            }

            _frameCount = gifFrames.Count;

            var dataFrames = await ExtractInfoMultiThread(gifFrames);

            if (_cancellationTask.IsCancellationRequested)
            {
                return null;
            }

            await UniTask.SwitchToMainThread();

            List<Texture2D> result = new List<Texture2D>(gifFrames.Count);
            for (int i = 0; i < gifFrames.Count; i++)
            {
                if (_cancellationTask.IsCancellationRequested)
                {
                    return null;
                }

                // Fewer converted frames than bitmaps means extraction stopped early, so null is
                // returned instead of a partial list.
                if (i >= dataFrames.Count)
                {
                    return null;
                }

                var data = dataFrames[i];
                // Width and Height are the GIF size set by UpdateInfo and GetFrame, and the data
                // is in the ARGB32 byte order that Bitmap2RawBytesAsyncThread produces.
                Texture2D tex = new Texture2D(Width, Height, TextureFormat.ARGB32, false);
                tex.LoadRawTextureData(data);
                tex.Apply();
                result.Add(tex);
                if (!string.IsNullOrEmpty(SubName))
                {
                    tex.name = $"{i}_{SubName}.gif";
                }
            }

            PerformanceTools.Stopwatch();
            return result;
        }

        /// <summary>
        /// Converts frames one at a time; after cancellation it stops converting but still disposes
        /// each bitmap, so the result can be shorter than the input.
        /// </summary>
        private async UniTask<List<byte[]>> ExtractInfo(List<Bitmap> gifFrames)
        {
            List<byte[]> dataFrames = new List<byte[]>(gifFrames.Count);
            for (int i = 0; i < gifFrames.Count; i++)
            {
                if (!_cancellationTask.IsCancellationRequested)
                {
                    var result = await Bitmap2RawBytesAsyncThread(gifFrames[i]);
                    dataFrames.Add(result);
                }

                gifFrames[i].Dispose();
            }

            await UniTask.SwitchToMainThread();
            return dataFrames;
        }

        private async UniTask<List<byte[]>> ExtractInfoMultiThread(List<Bitmap> gifFrames)
        {
            await UniTask.SwitchToTaskPool();


            // One frame per processor per batch: with 10 frames and 4 processors the batches are
            // 0-3, 4-7 and 8-9, each awaited before the next, and results are added in task order
            // so frame order is kept.
            int countThread = Environment.ProcessorCount;
            List<byte[]> dataFrames = new List<byte[]>(gifFrames.Count);
            for (int i = 0; i < gifFrames.Count; i += countThread)
            {
                if (_cancellationTask.IsCancellationRequested)
                {
                    break;
                }

                List<UniTask<byte[]>> dataTasks = new List<UniTask<byte[]>>();

                for (int j = 0; j < countThread; j++)
                {
                    var id = i + j;
                    if (id < gifFrames.Count)
                    {
                        var task = Bitmap2RawBytesAsyncThread(gifFrames[id]);
                        dataTasks.Add(task);
                    }
                }

                await UniTask.WhenAll(dataTasks);
                dataFrames.AddRange(dataTasks.Select((x => x.Result)));
            }

            // Every bitmap is disposed here, including those never converted after a cancellation.
            foreach (var frame in gifFrames)
            {
                frame?.Dispose();
            }

            await UniTask.SwitchToMainThread();
            return dataFrames;
        }

        private async UniTask<Texture2D> GetFrame(int index)
        {
            _gifImage.SelectActiveFrame(_frameDimension, index);
            // Also sets Width and Height from the drawn frame, which the texture creation in
            // GetFrameAsync relies on.
            using (Bitmap frameImage = new Bitmap(_gifImage.Width, _gifImage.Height))
            {
                Graphics.FromImage(frameImage).DrawImage(_gifImage, Point.Empty);
                Width = frameImage.Width;
                Height = frameImage.Height;

                var data = await Bitmap2RawBytesAsyncThread(frameImage);
                await UniTask.SwitchToMainThread();

                Texture2D tex = new Texture2D(frameImage.Width, frameImage.Height, TextureFormat.ARGB32, false);
                tex.LoadRawTextureData(data);

                tex.Apply();

                if (!string.IsNullOrEmpty(SubName))
                {
                    tex.name = $"{index}_{SubName}.gif";
                }

                return tex;
            }
        }

        private async UniTask<byte[]> Bitmap2RawBytesAsyncThread(Bitmap bmp)
        {
            await UniTask.SwitchToThreadPool();
            // Assumes 4 bytes per pixel and no row padding, which holds for the 32-bit ARGB format
            // that new Bitmap(width, height) uses by default.
            byte[] rgbValues = new byte[bmp.Width * bmp.Height * 4];
            byte[] returnData = new byte[bmp.Width * bmp.Height * 4];

            // This horizontal flip and the full reversal below together turn the image upside down
            // and reorder each pixel's bytes.
            bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);

            var alphaBitmap = bmp;
            var alphaBitmapData = alphaBitmap.LockBits(rect, ImageLockMode.ReadOnly, bmp.PixelFormat);
            Marshal.Copy(alphaBitmapData.Scan0, rgbValues, 0, rgbValues.Length);

            // Memory order per pixel is B, G, R, A; reversing the whole buffer yields A, R, G, B
            // per pixel, puts rows in the bottom-up order Unity textures use, and undoes the
            // earlier horizontal flip within each row.
            for (int t = 0; t < rgbValues.Length; t++)
            {
                int reverse = rgbValues.Length - 1 - t;
                returnData[reverse] = rgbValues[t];
            }

            bmp.UnlockBits(alphaBitmapData);
            return returnData;
        }
    }
}
