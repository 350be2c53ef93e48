// Replacement for the Unify wiki's TextureScale: resizes a texture in place.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        Resize(texture, newWidth, newHeight, true);
    }

    public static void Point(Texture2D texture, int newWidth, int newHeight)
    {
        Resize(texture, newWidth, newHeight, false);
    }

    private static void Resize(Texture2D texture, int newWidth, int newHeight, bool bilinear)
    {
        var source = texture.GetPixels();
        int width = texture.width, height = texture.height;
        var result = new Color[newWidth * newHeight];
        for (var y = 0; y < newHeight; y++)
        {
            for (var x = 0; x < newWidth; x++)
            {
                // Both modes map the first and last target pixel onto the first and last source
                // pixel, whereas the wiki's point mode steps by width / newWidth.
                var u = (float)x * (width - 1) / Mathf.Max(1, newWidth - 1);
                var v = (float)y * (height - 1) / Mathf.Max(1, newHeight - 1);
                int x0 = (int)u, y0 = (int)v;
                if (!bilinear)
                {
                    result[y * newWidth + x] = source[y0 * width + x0];
                    continue;
                }

                int x1 = Mathf.Min(x0 + 1, width - 1), y1 = Mathf.Min(y0 + 1, height - 1);
                var bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], u - x0);
                var top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], u - x0);
                result[y * newWidth + x] = Color.Lerp(bottom, top, v - y0);
            }
        }

        texture.Resize(newWidth, newHeight);
        texture.SetPixels(result);
        texture.Apply();
    }
}
