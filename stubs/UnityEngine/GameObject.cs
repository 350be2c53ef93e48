// Stand-in for UnityEngine.GameObject: keeps its components; the frame loop calls their messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();

        private bool _activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            lock (All)
            {
                All.Add(this);
            }

            Components.Add(new RectTransform { gameObject = this });
        }

        public Transform transform => (Transform)Components[0];

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public string tag { get; set; } = "Untagged";

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            _activeSelf = value;
            FrameLoop.ActiveChanged(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)Add(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Add(componentType);
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.Components.OfType<T>())
                .ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        private Component Add(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return transform;
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            Components.Add(component);
            FrameLoop.Added(component);
            return component;
        }

        /// <summary>Copies the object, its components and children; references inside the copied tree point at the copies, as in Unity.</summary>
        internal GameObject Clone(Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var clone = CloneTree(parent, copies);
            foreach (var component in copies.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(component) is Object target
                            && copies.TryGetValue(target, out var copy))
                        {
                            field.SetValue(component, copy);
                        }
                    }
                }
            }

            foreach (var component in copies.Values.OfType<Component>().ToList())
            {
                FrameLoop.Added(component);
            }

            return clone;
        }

        private GameObject CloneTree(Transform parent, Dictionary<Object, Object> copies)
        {
            var clone = new GameObject(name) { _activeSelf = _activeSelf, tag = tag };
            copies[this] = clone;
            clone.Components.Clear();
            foreach (var component in Components)
            {
                var copy = component.CloneFor(clone);
                clone.Components.Add(copy);
                copies[component] = copy;
            }

            clone.transform.SetParent(parent);
            foreach (Transform child in transform.Children.ToList())
            {
                child.gameObject.CloneTree(clone.transform, copies);
            }

            return clone;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var component in Components)
            {
                component.OnDestroyed();
            }

            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.OnDestroyed();
            }

            transform.SetParent(null);
            lock (All)
            {
                All.Remove(this);
            }
        }
    }
}
