/*
 * Shows a window that lives in its own scene: the scene is loaded additively if needed, the first
 * root object carrying a TSource is shown and cached, and HideScene later hides that cached
 * component. IsLoading is true while a load is running.
 */
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using System;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PelraTro.UiWindows.AuthorizationWindow
{
    /// <summary>
    /// Загружает сцену и возвращает компонент rootComponent из сцены
    /// </summary>
    public class SceneLoader<TSource> : MonoBehaviour where TSource : MonoBehaviour
    {
        [SerializeField] private SceneReference loginScene;

        public bool IsLoading { get; set; }

        private TSource _loadedScene;

        /// <summary>
        /// Отображает окно и возвращает его корневой компонент
        /// Если сцена не загружена, загружает сцену окна
        /// </summary>
        public async UniTask<TSource> ShowWindowAsync(Action<float> onProgress = null)
        {
            // The cached component is replaced on every call, so HideScene hides only the window
            // from the latest call, and nothing when no component was found.
            var loadedScene = await LoadSceneGetRootComponentAsync(loginScene.SceneName, onProgress);
            _loadedScene = loadedScene;
            return _loadedScene;
        }

        public void HideScene()
        {
            // Unity's overloaded null check also treats a destroyed component as null.
            if (_loadedScene != null)
            {
                _loadedScene.Hide();
            }
        }

        private async UniTask<TSource> LoadSceneGetRootComponentAsync(string sceneName, Action<float> onProgress)
        {
            IsLoading = true;

            Scene scene = SceneManager.GetSceneByName(sceneName);

            // An already loaded scene skips the load and reports no progress.
            if (scene.isLoaded == false)
            {
                // Load scene additively from build settings
                AsyncOperation loadSceneAsync = SceneManager.LoadSceneAsync(loginScene.SceneName, LoadSceneMode.Additive);
                loadSceneAsync.allowSceneActivation = true;
                // Progress is reported once per frame while loading; the loop exits as soon as the
                // load is done, so the callback never sees the finished state.
                while (loadSceneAsync.isDone == false)
                {
                    onProgress?.Invoke(loadSceneAsync.progress);
                    await Awaiters.NextFrame;
                }

                await Awaiters.NextFrame;

                // The Scene value taken before loading may not describe the loaded scene, so after
                // one more frame it is fetched again by name.
                scene = SceneManager.GetSceneByName(sceneName);
            }

            var result = GetRootComponentInScene(scene);
            IsLoading = false;
            return result;
        }

        // Shows and returns the first root object's TSource component, or null if none is found
        private TSource GetRootComponentInScene(Scene scene)
        {
            GameObject[] objs = scene.GetRootGameObjects();

            if (objs != null)
            {
                foreach (var obj in objs)
                {
                    var showWindow = obj.GetComponent<TSource>();
                    if (showWindow != null)
                    {
                        showWindow.Show();
                        return showWindow;
                    }
                }
            }

            return default;
        }
    }
}
