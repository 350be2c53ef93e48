// Replacement for System.Drawing.Graphics: draws one image into a bitmap (see Image.cs).
using SkiaSharp;

namespace System.Drawing
{
    /// <summary>
    /// DrawImage replaces the target pixels, alpha included, where GDI+ blends over them.
    /// </summary>
    public sealed class Graphics : IDisposable
    {
        private readonly SKCanvas _canvas;

        private Graphics(Image image)
        {
            _canvas = new SKCanvas(image.Active);
        }

        public static Graphics FromImage(Image image)
        {
            return new Graphics(image);
        }

        public void DrawImage(Image image, Point point)
        {
            using (var paint = new SKPaint { BlendMode = SKBlendMode.Src })
            {
                _canvas.DrawBitmap(image.Active, point.X, point.Y, paint);
            }

            _canvas.Flush();
        }

        public void Dispose()
        {
            _canvas.Dispose();
        }
    }
}
