// Replacement for System.Drawing.Bitmap over SkiaSharp (see Image.cs).
using System.Runtime.InteropServices;
using SkiaSharp;

namespace System.Drawing
{
    /// <summary>
    /// Only RotateNoneFlipX is supported and other values throw NotSupportedException; LockBits
    /// ignores its arguments and pins every pixel with a stride of width times four.
    /// </summary>
    public sealed class Bitmap : Image
    {
        private GCHandle _locked;

        public Bitmap(int width, int height)
        {
            Active = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            Active.Erase(SKColors.Transparent);
        }

        public Imaging.PixelFormat PixelFormat => Imaging.PixelFormat.Format32bppArgb;

        public void RotateFlip(RotateFlipType rotateFlipType)
        {
            if (rotateFlipType != RotateFlipType.RotateNoneFlipX)
            {
                throw new NotSupportedException(rotateFlipType.ToString());
            }

            var flipped = new SKBitmap(Active.Info);
            using (var canvas = new SKCanvas(flipped))
            {
                canvas.Scale(-1, 1, Width / 2f, 0);
                canvas.DrawBitmap(Active, 0, 0);
            }

            Active.Dispose();
            Active = flipped;
        }

        public Imaging.BitmapData LockBits(Rectangle rect, Imaging.ImageLockMode flags, Imaging.PixelFormat format)
        {
            _locked = GCHandle.Alloc(Active.Bytes, GCHandleType.Pinned);
            return new Imaging.BitmapData { Width = Width, Height = Height, Stride = Width * 4, Scan0 = _locked.AddrOfPinnedObject() };
        }

        public void UnlockBits(Imaging.BitmapData bitmapData)
        {
            _locked.Free();
        }
    }
}
