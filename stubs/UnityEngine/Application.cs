// Stand-in for UnityEngine.Application, Caching and SystemInfo: the folders lie under a data root that the host sets.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string _dataRoot = Path.Combine(AppContext.BaseDirectory, "PelraTro_Data");

        /// <summary>The player's data folder; streaming assets and the cache lie under it. The host sets it.</summary>
        public static string DataRoot
        {
            get => _dataRoot;
            set => _dataRoot = value;
        }

        public static string streamingAssetsPath => Path.Combine(_dataRoot, "StreamingAssets");

        public static string persistentDataPath => Path.Combine(_dataRoot, "Persistent");

        public static bool isEditor => false;

        public static SystemLanguage systemLanguage => SystemLanguage.Russian;

        public static event Action quitting;

        public static bool HasQuit { get; private set; }

        public static void Quit()
        {
            HasQuit = true;
            quitting?.Invoke();
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }
    }

    public enum SystemLanguage
    {
        English = 10,
        Russian = 30,
        Unknown = 42,
    }

    public static class Caching
    {
        public static Cache defaultCache => new Cache { path = Path.Combine(Application.DataRoot, "Cache") };
    }

    public struct Cache
    {
        public string path { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(
            System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }
}
