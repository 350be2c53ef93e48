/*
 * Small helpers for collections, GameObject visibility, destroying children, stepping cyclically
 * through arrays and instantiating prefabs. Every destroy call goes through one private helper
 * that chooses immediate or deferred destruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PelraTro.SelteVelCore.Common.Lib.Extensions
{
    public static class Extensions
    {
        public static bool Empty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// Duplicate keys collapse, so the set can hold fewer items than the source.
        /// </summary>
        public static HashSet<TKey> ToHashSet<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector)
        {
            return new HashSet<TKey>(source.Select(selector));
        }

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

        public static void DestroyAllChildren(this Transform parent, bool immediate)
        {
            // Children are copied to an array first because destroying them immediately would
            // change the child list during the loop.
            foreach (Transform child in parent.Cast<Transform>().ToArray())
            {
                Destroy(child.gameObject, immediate);
            }
        }

        public static void DestroyAllChildrenByType<T>(this Transform parent, bool immediate) where T : Component
        {
            foreach (Transform child in parent.Cast<Transform>().ToArray())
            {
                if (child.GetComponent<T>() != null)
                {
                    Destroy(child.gameObject, immediate);
                }
            }
        }

        /// <summary>
        /// Wraps around: in [a, b, c], the element after c is a, since (2 + 1) % 3 = 0. Returns
        /// null when current is not found, which includes an empty array.
        /// </summary>
        public static T GetNextElement<T>(this T[] elements, T current) where T : class
        {
            var index = Array.IndexOf(elements, current);
            return index >= 0 ? elements[(index + 1) % elements.Length] : null;
        }

        public static T GetPreviousElement<T>(this T[] elements, T current) where T : class
        {
            var index = Array.IndexOf(elements, current);
            // Adding Length keeps the index non-negative: before a (index 0) comes (0 + 3 - 1) % 3
            // = 2, which is c.
            return index >= 0 ? elements[(index + elements.Length - 1) % elements.Length] : null;
        }

        /// <summary>
        /// Activates the copy, so an inactive prefab still produces a visible instance.
        /// </summary>
        public static T CreateGameobject<T>(this T prefab, Transform parent) where T : Component
        {
            var instance = Object.Instantiate(prefab, parent);
            instance.gameObject.SetActive(true);
            return instance;
        }

        /// <summary>
        /// Immediate destruction happens at once, while Destroy removes the object after the
        /// current update loop.
        /// </summary>
        private static void Destroy(GameObject gameObject, bool immediate)
        {
            if (immediate)
            {
                Object.DestroyImmediate(gameObject);
            }
            else
            {
                Object.Destroy(gameObject);
            }
        }
    }
}
