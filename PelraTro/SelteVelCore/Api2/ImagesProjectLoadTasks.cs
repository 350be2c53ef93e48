/*
 * Caches one texture load per image URL, so repeated requests for the same URL get back the same
 * pending UniTask and do not start a second download. On the first request for a URL,
 * GetTaskLoadTexture creates a texture storage under "projects", starts its async load, and keeps
 * both keyed by that URL. CleatAll unloads every cached storage and empties the cache, so the next
 * request for any URL starts a fresh load.
 */
using PelraTro.SelteVelCore.Common;

using UniRx.Async;

using FileExtension.sdk.Tools;

using System.Collections.Generic;

namespace PelraTro.SelteVelCore.Api2
{
    public class ImagesProjectLoadTasks
    {
        public string ios = "ios";
        public string android = "android";
        public string logo = "ios";

        public string exportProject = "project";

        Dictionary<string, ImagesProjectTask> _taskLoading = new Dictionary<string, ImagesProjectTask>();
        public class ImagesProjectTask
        {
            public UniTask<TextureStorage> taskLoad;
            public TextureStorage storage;
        }

        public UniTask<TextureStorage> GetTaskLoadTexture(string imageUrl)
        {
            // A null result means the URL has not been requested yet, or has been requested but
            // the cache was cleared since.
            ImagesProjectTask imagesProjectTask = DictExtensions.GetValueOrDefault(_taskLoading, imageUrl);
            if (imagesProjectTask == null)
            {
                TextureStorage storage = LoadImageUtil.CreateTextureStorageFromUrl(imageUrl, "projects");
                imagesProjectTask = new ImagesProjectTask()
                {
                    taskLoad = LoadImageUtil.LoadTextureStorageAsync(storage),
                    storage = storage,
                };

                // Add throws on a duplicate key, but it is only reached after the lookup found
                // nothing for this URL.
                _taskLoading.Add(imageUrl, imagesProjectTask);
            }
            // Every caller for this URL receives this same task object, not a new one.
            return imagesProjectTask.taskLoad;
        }

        public void CleatAll()
        {
            foreach (var tt in _taskLoading)
            {
                // Each storage is unloaded before the dictionary is cleared, because once the
                // entries are dropped these storages can no longer be reached from here.
                tt.Value.storage.Unload();
            }
            _taskLoading.Clear();
        }
    }
}
