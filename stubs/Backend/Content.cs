// The replacement backend's content files (images, OBJ models, GIFs), with a blank placeholder image for missing art.
using Microsoft.AspNetCore.StaticFiles;

namespace Backend;

public static class Content
{
    private static readonly byte[] BlankImage = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/x8AAwMCAO+ip1sAAAAASUVORK5CYII=");

    private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

    public static void Map(WebApplication app, string contentRoot)
    {
        var types = new FileExtensionContentTypeProvider();
        app.MapGet("/content/{**path}", (string path) =>
        {
            var root = Path.GetFullPath(contentRoot);
            var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
            if (full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full))
            {
                return Results.File(full, types.TryGetContentType(full, out var type) ? type : "application/octet-stream");
            }

            return ImageExtensions.Contains(Path.GetExtension(full).ToLowerInvariant())
                ? Results.Bytes(BlankImage, "image/png")
                : Results.NotFound();
        });
    }
}
