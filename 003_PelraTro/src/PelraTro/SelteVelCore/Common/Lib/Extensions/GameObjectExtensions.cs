using UnityEngine;

namespace PelraTro.SelteVelCore.Common.Lib.Extensions
{
    public static class GameObjectExtensions
    {
        public static void Show(this GameObject gameObject)
        {
            gameObject.SetActive(true);
        }

        public static void Hide(this GameObject gameObject)
        {
            gameObject.SetActive(false);
        }

        public static void Show(this Component component)
        {
            component.gameObject.SetActive(true);
        }

        public static void Hide(this Component component)
        {
            component.gameObject.SetActive(false);
        }

        public static T CreateGameobject<T>(this T prefab, Transform parent) where T : Component
        {
            var instance = Object.Instantiate(prefab, parent);
            instance.gameObject.SetActive(true);
            return instance;
        }
    }
}
