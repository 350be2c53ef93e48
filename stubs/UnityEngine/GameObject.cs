// Stand-in for UnityEngine.GameObject: keeps its components; the frame loop calls their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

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

            // Every object starts with a RectTransform in this stub, while Unity gives a new
            // GameObject a plain Transform.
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

        /// <summary>
        /// Copies the object, its components and children as Unity does: each component is made anew and gets the
        /// original's serialized fields (a script's public and [SerializeField] fields, an engine component's state);
        /// references inside the copied tree point at the copies, arrays, lists and [Serializable] objects are copied,
        /// and events start without the listeners that code added.
        /// </summary>
        internal GameObject Clone(Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var clone = CloneTree(parent, copies);
            foreach (var pair in copies.Where(p => p.Key is Component))
            {
                CopyFields(pair.Key, pair.Value, typeof(Component), copies);
            }

            foreach (var component in copies.Values.OfType<Component>().ToList())
            {
                FrameLoop.Added(component);
            }

            return clone;
        }

        private static void CopyFields(object original, object copy, Type upTo, Dictionary<Object, Object> copies)
        {
            for (var type = original.GetType(); type != upTo; type = type.BaseType)
            {
                // Only scripts compiled into the assembly of this name are limited to public and
                // [SerializeField] fields. Scripts from any other assembly have all their fields
                // copied, including private ones, while Unity applies the same rule to every
                // script.
                var script = type.Assembly.GetName().Name == "Assembly-CSharp";
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsNotSerialized && !field.IsInitOnly && IsSerialized(field.FieldType)
                        && (!script || field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        field.SetValue(copy, CopyValue(field.GetValue(original), copies));
                    }
                }
            }
        }

        private static bool IsSerialized(Type type)
        {
            // The recursion makes a List<List<int>> or an int[][] count as serialized here.
            // Unity's serializer skips nested arrays and lists.
            if (type.IsArray || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerialized(type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0]);
            }

            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System");
        }

        private static object CopyValue(object value, Dictionary<Object, Object> copies)
        {
            switch (value)
            {
                case Object target:
                    return copies.TryGetValue(target, out var copy) ? copy : target;
                case null:
                case string _:
                case ValueType _:
                    return value;
                case UnityEventBase _:
                    // A copied event starts with no listeners at all, not even the persistent ones
                    // set in the inspector, which Unity's Instantiate keeps.
                    return Activator.CreateInstance(value.GetType(), true);
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), copies), i);
                    }

                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, copies));
                    }

                    return listCopy;
                default:
                    var objectCopy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, objectCopy, typeof(object), copies);
                    return objectCopy;
            }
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
