// Stand-in for UnityEngine.SceneManagement: scenes are not written; the manager records what is asked for.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene
    {
        public string name { get; internal set; }

        public int buildIndex { get; internal set; }

        public bool isLoaded { get; internal set; }

        public GameObject[] GetRootGameObjects()
        {
            return SceneManager.Roots(name);
        }
    }

    public static class SceneManager
    {
        private static readonly List<string> Loaded = new List<string>();
        private static readonly Dictionary<string, List<GameObject>> RootObjects = new Dictionary<string, List<GameObject>>();

        /// <summary>The scenes asked for, in order.</summary>
        public static List<string> Requested { get; } = new List<string>();

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Record(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Record(sceneBuildIndex.ToString(), mode);
        }

        /// <summary>
        /// The returned operation is already complete; Unity's finishes over later frames.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Record(sceneName, mode);
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return LoadSceneAsync(sceneBuildIndex.ToString(), mode);
        }

        public static Scene GetSceneByName(string name)
        {
            lock (Loaded)
            {
                // buildIndex here is the scene's place in the loaded list, or -1 when it is not
                // loaded, not its index in the build settings as in Unity.
                return new Scene { name = name, isLoaded = Loaded.Contains(name), buildIndex = Loaded.IndexOf(name) };
            }
        }

        public static Scene GetActiveScene()
        {
            lock (Loaded)
            {
                return Loaded.Count == 0 ? new Scene() : GetSceneByName(Loaded[Loaded.Count - 1]);
            }
        }

        /// <summary>A scene that the host builds from code, as the scene files are not part of the build.</summary>
        public static Scene CreateScene(string sceneName)
        {
            lock (Loaded)
            {
                Loaded.Add(sceneName);
                RootObjects[sceneName] = new List<GameObject>();
                return GetSceneByName(sceneName);
            }
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            lock (Loaded)
            {
                RootObjects[scene.name].Add(go);
            }
        }

        internal static GameObject[] Roots(string sceneName)
        {
            lock (Loaded)
            {
                return RootObjects.TryGetValue(sceneName ?? "", out var roots) ? roots.ToArray() : new GameObject[0];
            }
        }

        private static void Record(string sceneName, LoadSceneMode mode)
        {
            lock (Loaded)
            {
                if (mode == LoadSceneMode.Single)
                {
                    Loaded.Clear();
                }

                // The name is recorded at once and nothing is loaded; Unity loads the scene in the
                // next frame.
                Loaded.Add(sceneName);
                Requested.Add(sceneName);
            }
        }
    }
}
