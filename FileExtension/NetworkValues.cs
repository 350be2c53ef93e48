using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace FileExtension
{
    /// <summary>The server, content, update and Yandex Disk API addresses, read from settings.json in the streaming assets.</summary>
    public static class NetworkValues
    {
        private static Settings _settings;

        public static string ServerUrl => Get().ServerUrl;

        public static string ContentUrl => Get().ContentUrl;

        public static string UpdateContentRoot => Get().UpdateContentRoot;

        /// <summary>Optional: null keeps the Yandex Disk address that Storage.Core.YaDisk names.</summary>
        public static string YaDiskApiUrl => Get().YaDiskApiUrl;

        /// <summary>
        /// Turns backslashes into slashes and drops leading slashes, so a path written \a\b.png
        /// becomes a/b.png. A null url stays null.
        /// </summary>
        public static void ClearUrl(ref string url)
        {
            url = url?.Replace("\\", "/").TrimStart('/');
        }

        /// <summary>
        /// Reads the file once and caches it, so later edits to it are not picked up. Without the
        /// file, every URL is empty and YaDiskApiUrl is null.
        /// </summary>
        private static Settings Get()
        {
            if (_settings == null)
            {
                var path = Path.Combine(Application.streamingAssetsPath, "settings.json");
                _settings = File.Exists(path) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path)) : new Settings();
            }

            return _settings;
        }

        private class Settings
        {
            public string ServerUrl = "";
            public string ContentUrl = "";
            public string UpdateContentRoot = "";
            public string YaDiskApiUrl;
        }
    }
}
