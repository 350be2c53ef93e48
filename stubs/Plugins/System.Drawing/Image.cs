// Replacement for System.Drawing's image and GIF-frame part (the served System.Drawing.Common runs only
// on Windows): frames are decoded and composed by SkiaSharp; pixels are kept as 32-bit BGRA, top row first.
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace System.Drawing
{
    /// <summary>
    /// FromStream decodes every frame at once into full BGRA bitmaps, each built on a copy of the
    /// frame it requires. Time is the only dimension listed, and SelectActiveFrame ignores the
    /// dimension argument. GetPropertyItem knows only 0x5100 and gives each frame's duration in
    /// milliseconds divided by ten, so 70 gives 7, as four bytes per frame.
    /// </summary>
    public class Image : IDisposable
    {
        private readonly List<SKBitmap> _frames = new List<SKBitmap>();
        private readonly List<int> _delays = new List<int>();

        protected Image()
        {
        }

        public int Width => Active.Width;

        public int Height => Active.Height;

        public Guid[] FrameDimensionsList => new[] { Imaging.FrameDimension.Time.Guid };

        internal SKBitmap Active { get; set; }

        public static Image FromStream(Stream stream)
        {
            var image = new Image();
            using (var codec = SKCodec.Create(stream) ?? throw new ArgumentException("Parameter is not valid."))
            {
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                var frameInfos = codec.FrameInfo;
                for (var i = 0; i < Math.Max(1, frameInfos.Length); i++)
                {
                    var required = frameInfos.Length == 0 ? -1 : frameInfos[i].RequiredFrame;
                    var bitmap = required >= 0 ? image._frames[required].Copy() : new SKBitmap(info);
                    if (required < 0)
                    {
                        bitmap.Erase(SKColors.Transparent);
                    }

                    codec.GetPixels(info, bitmap.GetPixels(), new SKCodecOptions(i, required));
                    image._frames.Add(bitmap);
                    image._delays.Add(frameInfos.Length == 0 ? 0 : frameInfos[i].Duration);
                }
            }

            image.Active = image._frames[0];
            return image;
        }

        public int GetFrameCount(Imaging.FrameDimension dimension)
        {
            return _frames.Count;
        }

        public int SelectActiveFrame(Imaging.FrameDimension dimension, int frameIndex)
        {
            Active = _frames[frameIndex];
            return 0;
        }

        public Imaging.PropertyItem GetPropertyItem(int propid)
        {
            if (propid != 0x5100)
            {
                throw new ArgumentException("Property cannot be found.");
            }

            var value = new byte[_delays.Count * 4];
            for (var i = 0; i < _delays.Count; i++)
            {
                BitConverter.GetBytes(_delays[i] / 10).CopyTo(value, i * 4);
            }

            return new Imaging.PropertyItem { Id = propid, Value = value };
        }

        public void Dispose()
        {
            foreach (var frame in _frames)
            {
                frame.Dispose();
            }

            _frames.Clear();
        }
    }
}
