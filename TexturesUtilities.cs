using UnityEngine;

/// <summary>
/// Pixel helpers that work on the CPU side, so sources and targets must be readable. Each method
/// calls Apply once, after its loop, so the GPU copy is uploaded a single time.
/// </summary>
public static class TexturesUtilities
{
    /// <summary>
    /// Overwrites the given texture in place and returns the same instance.
    /// </summary>
    public static Texture2D SetOneColor(Texture2D texture, Color color)
    {
        var pixels = texture.GetPixels();
        for (var i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }

        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    public static Texture2D DrawTextureInTexture(Texture2D target, int x, int y, Texture2D source)
    {
        for (var sy = 0; sy < source.height; sy++)
        {
            for (var sx = 0; sx < source.width; sx++)
            {
                target.SetPixel(x + sx, y + sy, source.GetPixel(sx, sy));
            }
        }

        target.Apply();
        return target;
    }

    public static Texture2D ScaleTexture(Texture2D source, int width, int height)
    {
        var result = new Texture2D(width, height, source.format, false);
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // Nearest-neighbour sampling by integer division. A source 100 wide scaled to 40
                // maps x=39 to 39*100/40 = 97.
                result.SetPixel(x, y, source.GetPixel(x * source.width / width, y * source.height / height));
            }
        }

        result.Apply();
        return result;
    }

    public static Texture2D ScaleBilinear(Texture2D source, int width, int height)
    {
        var result = new Texture2D(width, height, source.format, false);
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                // Maps pixel centres. Scaling 4 wide to 2 gives u = 0.5*4/2 - 0.5 = 0.5 for x=0,
                // an even mix of source pixels 0 and 1. Edge pixels can ask for -1 or width, which
                // GetPixel resolves by the texture's wrap mode.
                var u = (x + 0.5f) * source.width / width - 0.5f;
                var v = (y + 0.5f) * source.height / height - 0.5f;
                int x0 = Mathf.FloorToInt(u), y0 = Mathf.FloorToInt(v);
                float fx = u - x0, fy = v - y0;
                var bottom = Color.Lerp(source.GetPixel(x0, y0), source.GetPixel(x0 + 1, y0), fx);
                var top = Color.Lerp(source.GetPixel(x0, y0 + 1), source.GetPixel(x0 + 1, y0 + 1), fx);
                result.SetPixel(x, y, Color.Lerp(bottom, top, fy));
            }
        }

        result.Apply();
        return result;
    }

    public static Texture2D Blur(Texture2D source, int radius)
    {
        var result = new Texture2D(source.width, source.height, source.format, false);
        for (var y = 0; y < source.height; y++)
        {
            for (var x = 0; x < source.width; x++)
            {
                var sum = new Color(0, 0, 0, 0);
                var count = 0;
                // Box blur over (2*radius+1)^2 samples, which is 9 for radius 1. Edges are
                // clamped, so count is always the full square, and radius 0 copies the image.
                for (var dy = -radius; dy <= radius; dy++)
                {
                    for (var dx = -radius; dx <= radius; dx++)
                    {
                        sum += source.GetPixel(Mathf.Clamp(x + dx, 0, source.width - 1), Mathf.Clamp(y + dy, 0, source.height - 1));
                        count++;
                    }
                }

                result.SetPixel(x, y, sum / count);
            }
        }

        result.Apply();
        return result;
    }

    public static Texture2D ResizeTextureIfNeed(this Texture2D texture, int maxWidth = 1024, int maxHeight = 1024)
    {
        // Returns the same instance when it already fits. Otherwise it returns a new texture that
        // keeps the aspect ratio.
        if (texture.width <= maxWidth && texture.height <= maxHeight)
        {
            return texture;
        }

        var scale = Mathf.Min((float)maxWidth / texture.width, (float)maxHeight / texture.height);
        // 2048x1024 with 1024 limits gives scale 0.5 and 1024x512. Max(1, ...) keeps a very thin
        // side from rounding to 0.
        return ScaleBilinear(texture, Mathf.Max(1, Mathf.RoundToInt(texture.width * scale)),
            Mathf.Max(1, Mathf.RoundToInt(texture.height * scale)));
    }
}
