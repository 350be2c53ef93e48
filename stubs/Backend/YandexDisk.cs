// Replacement for the Yandex Disk public-resources API: each folder under the disk root is a published
// folder, found by the last segment of its public key.
using System.Text.Json.Serialization;

namespace Backend;

public static class YandexDisk
{
    private const string ResourcesPath = "/v1/disk/public/resources";
    private const string DownloadPath = "/v1/disk/public/download";

    public static void Map(WebApplication app, string diskRoot)
    {
        app.MapGet(ResourcesPath, (HttpRequest request, string public_key, string path, int? offset, int? limit) =>
        {
            var local = Resolve(diskRoot, public_key, path);
            if (local == null)
            {
                return NotFound();
            }

            var baseUrl = $"{request.Scheme}://{request.Host}";
            var item = Describe(baseUrl, public_key, local.Value.root, local.Value.full);
            if (item.type == "dir")
            {
                var children = Directory.EnumerateFileSystemEntries(local.Value.full)
                    .OrderBy(p => p, StringComparer.Ordinal)
                    .Select(p => Describe(baseUrl, public_key, local.Value.root, p))
                    .ToList();
                var from = Math.Clamp(offset ?? 0, 0, children.Count);
                var count = Math.Clamp(limit ?? 20, 0, children.Count - from);
                item._embedded = new Embedded
                {
                    items = children.GetRange(from, count),
                    offset = from,
                    limit = limit ?? 20,
                    total = children.Count,
                    path = item.path,
                };
            }

            return Results.Json(item);
        });

        app.MapGet(DownloadPath, (string public_key, string path) =>
        {
            var local = Resolve(diskRoot, public_key, path);
            if (local == null || !File.Exists(local.Value.full))
            {
                return NotFound();
            }

            return Results.File(local.Value.full, "application/octet-stream");
        });
    }

    private static IResult NotFound()
    {
        return Results.Json(new { error = "DiskNotFoundError", message = "Не удалось найти запрошенный ресурс.", description = "Resource not found." },
            statusCode: StatusCodes.Status404NotFound);
    }

    private static (string root, string full)? Resolve(string diskRoot, string publicKey, string path)
    {
        var name = publicKey?.TrimEnd('/').Split('/').LastOrDefault();
        if (string.IsNullOrEmpty(name) || name == "." || name == "..")
        {
            return null;
        }

        var root = Path.GetFullPath(Path.Combine(diskRoot, name));
        var full = Path.GetFullPath(Path.Combine(root, (path ?? "/").TrimStart('/')));
        var inside = full == root || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        if (!Directory.Exists(root) || !inside || (!Directory.Exists(full) && !File.Exists(full)))
        {
            return null;
        }

        return (root, full);
    }

    private static Item Describe(string baseUrl, string publicKey, string root, string full)
    {
        var isDir = Directory.Exists(full);
        var relative = "/" + Path.GetRelativePath(root, full).Replace(Path.DirectorySeparatorChar, '/').TrimStart('.');
        var info = isDir ? (FileSystemInfo)new DirectoryInfo(full) : new FileInfo(full);
        return new Item
        {
            public_key = publicKey,
            name = relative == "/" ? Path.GetFileName(root) : info.Name,
            path = relative,
            type = isDir ? "dir" : "file",
            size = isDir ? 0 : ((FileInfo)info).Length,
            created = info.CreationTimeUtc,
            modified = info.LastWriteTimeUtc,
            file = isDir ? null : $"{baseUrl}{DownloadPath}?public_key={Uri.EscapeDataString(publicKey)}&path={Uri.EscapeDataString(relative)}",
        };
    }

    /// <summary>
    /// Items here carry no md5, sha256, mime_type, media_type or resource_id, which the Yandex Disk
    /// API returns for files.
    /// </summary>
    private class Item
    {
        public string public_key { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string type { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public long size { get; set; }
        public DateTime created { get; set; }
        public DateTime modified { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string file { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Embedded _embedded { get; set; }
    }

    /// <summary>
    /// The Yandex Disk API's embedded list also reports its sort field and takes a sort argument;
    /// this one has neither and always lists entries in ordinal path order.
    /// </summary>
    private class Embedded
    {
        public List<Item> items { get; set; }
        public int offset { get; set; }
        public int limit { get; set; }
        public int total { get; set; }
        public string path { get; set; }
    }
}
