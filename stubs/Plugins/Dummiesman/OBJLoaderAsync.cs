// Replacement for the asynchronous OBJ loader: parses off the main thread, builds the objects on it.
using System.IO;
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine;

namespace Dummiesman
{
    public class OBJLoaderAsync
    {
        public async Task<GameObject> LoadAsync(string path)
        {
            var parts = await Task.Run(() => OBJLoader.Parse(File.ReadAllLines(path)));
            await UniTask.SwitchToMainThread();
            return OBJLoader.Build(Path.GetFileNameWithoutExtension(path), parts);
        }
    }
}
