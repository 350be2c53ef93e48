// Replacement for System.Drawing's small types (see Image.cs).
namespace System.Drawing
{
    /// <summary>
    /// Only two of System.Drawing's RotateFlipType members are defined here, with the same values.
    /// </summary>
    public enum RotateFlipType
    {
        RotateNoneFlipNone = 0,
        RotateNoneFlipX = 4,
    }
}

namespace System.Drawing.Imaging
{
    public sealed class FrameDimension
    {
        public FrameDimension(Guid guid)
        {
            Guid = guid;
        }

        public static FrameDimension Time { get; } = new FrameDimension(new Guid("6aedbd6d-3fb5-418a-83a6-7f45229dc872"));

        public Guid Guid { get; }
    }

    public sealed class PropertyItem
    {
        public int Id { get; set; }

        public byte[] Value { get; set; }
    }

    public sealed class BitmapData
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int Stride { get; set; }

        public IntPtr Scan0 { get; set; }
    }

    public enum ImageLockMode
    {
        ReadOnly = 1,
    }

    public enum PixelFormat
    {
        Format32bppArgb = 2498570,
    }
}
