/*
 * Wraps file reads and writes for plain paths and image files. Writes create missing parent
 * folders and can skip files that already exist, and reads return null instead of throwing for
 * missing files. Each async variant moves to a thread-pool thread and then runs the same
 * synchronous code. Texture loading reads the bytes first and builds the Texture2D only on the
 * main thread, returning both the texture and its raw bytes.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public static class FileUtility
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png" };

        /// <summary>
        /// Joins the segments and turns every backslash into a forward slash, so a Windows result
        /// such as a\b\c.png becomes a/b/c.png.
        /// </summary>
        public static string PathCombine(params string[] paths)
        {
            return Path.Combine(paths).Replace("\\", "/");
        }

        /// <summary>
        /// True only for an existing file whose extension, lowercased, is .jpg, .jpeg or .png:
        /// photo.JPG passes, while a .gif or a missing file does not.
        /// </summary>
        public static bool isFileIsImage(string path)
        {
            return File.Exists(path) && System.Array.IndexOf(ImageExtensions, Path.GetExtension(path).ToLowerInvariant()) >= 0;
        }

        public static void WriteFile(string path, string text)
        {
            WriteFile(path, text, Encoding.UTF8, true);
        }

        /// <summary>
        /// With overwrite false, an existing file is left as it is and the call returns silently.
        /// Otherwise parent folders are created first, so a missing directory does not stop the
        /// write.
        /// </summary>
        public static void WriteFile(string path, string text, Encoding encoding, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                return;
            }

            CreateDirectory(path);
            File.WriteAllText(path, text, encoding);
        }

        public static void WriteFile(string path, byte[] data, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                return;
            }

            CreateDirectory(path);
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Performs the write on a thread-pool thread, and the method itself never switches back to
        /// the main thread.
        /// </summary>
        public static async UniTask WriteFileAsync(string path, string text, Encoding encoding)
        {
            await UniTask.SwitchToThreadPool();
            WriteFile(path, text, encoding, true);
        }

        public static async UniTask WriteFileAsync(string path, byte[] data, bool overwrite)
        {
            await UniTask.SwitchToThreadPool();
            WriteFile(path, data, overwrite);
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing.
        /// </summary>
        public static string ReadFile(string path, Encoding encoding)
        {
            return File.Exists(path) ? File.ReadAllText(path, encoding) : null;
        }

        public static byte[] ReadFileBytes(string path)
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public static async UniTask<string> ReadFileStringAsync(string path)
        {
            await UniTask.SwitchToThreadPool();
            return ReadFile(path, Encoding.UTF8);
        }

        public static async UniTask<byte[]> ReadFileBytesAsync(string path)
        {
            await UniTask.SwitchToThreadPool();
            return ReadFileBytes(path);
        }

        /// <summary>
        /// Gives the same result as ReadFileBytesAsync, but reads inside Task.Run and wraps that
        /// task as a UniTask.
        /// </summary>
        public static UniTask<byte[]> ReadFileAsyncThread(string path)
        {
            return new UniTask<byte[]>(Task.Run(() => ReadFileBytes(path)));
        }

        public static Texture2D LoadTexture(string path, out byte[] data)
        {
            return LoadTexture(path, out data, TextureFormat.ARGB32);
        }

        /// <summary>
        /// The 2x2 size is only a placeholder, because LoadImage resizes the texture to the decoded
        /// image, and no mipmaps are made. data receives the raw file bytes, or null along with a
        /// null texture when the file is missing.
        /// </summary>
        public static Texture2D LoadTexture(string path, out byte[] data, TextureFormat format)
        {
            data = ReadFileBytes(path);
            if (data == null)
            {
                return null;
            }

            var texture = new Texture2D(2, 2, format, false) { name = Path.GetFileName(path) };
            texture.LoadImage(data);
            return texture;
        }

        public static Task<TextureLoadedData> LoadTextureAsync(string path)
        {
            return LoadTextureAsync(path, TextureFormat.ARGB32);
        }

        public static async Task<TextureLoadedData> LoadTextureAsync(string path, TextureFormat format)
        {
            var data = await ReadFileBytesAsync(path);
            // Texture2D has to be created on Unity's main thread, so the file is read on the
            // thread pool and the texture is made only after switching back.
            await UniTask.SwitchToMainThread();
            if (data == null)
            {
                // A missing file yields an object whose Texture and Data are both null, never a
                // null result.
                return new TextureLoadedData();
            }

            var texture = new Texture2D(2, 2, format, false) { name = Path.GetFileName(path) };
            texture.LoadImage(data);
            return new TextureLoadedData { Texture = texture, Data = data };
        }

        /// <summary>
        /// A bare file name has an empty directory part, so nothing is created for it.
        /// </summary>
        private static void CreateDirectory(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
