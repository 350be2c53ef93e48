// Stand-in for UnityEngine.Resources and TextAsset: resources are files under the data root's Resources folder.
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static string Root => Path.Combine(Application.DataRoot, "Resources");

        public static Object Load(string path)
        {
            var file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Root, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Root, path)), Path.GetFileName(path) + ".*")
                : new string[0];
            // Any matching file loads as a TextAsset of its text; Unity loads the asset in its own
            // type, such as a texture.
            return file.Length == 0 ? null : new TextAsset(File.ReadAllText(file[0])) { name = Path.GetFileName(path) };
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return GameObject.All.ToArray().SelectMany(go => go.Components).OfType<T>().ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }
}
