// Stand-in for UnityEngine.Object: a destroyed object compares equal to null, as in Unity.
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Uses the runtime hash code, which two live objects can share, unlike Unity's instance
        /// ID, which is unique among loaded objects.
        /// </summary>
        public int GetInstanceID()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj.OnDestroyed();
            }
        }

        /// <summary>
        /// The delay t is ignored and the object is marked destroyed at once; Unity destroys it
        /// after t seconds, and never before the end of the frame.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.All.SelectMany(go => go.Components).OfType<T>().FirstOrDefault(c => c != null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            switch (original)
            {
                case GameObject go:
                    return (T)(Object)go.Clone(parent);
                case Component component:
                    var clone = component.gameObject.Clone(parent);
                    return (T)(Object)clone.Components[component.gameObject.Components.IndexOf(component)];
                default:
                    return (T)original.MemberwiseClone();
            }
        }

        internal virtual void OnDestroyed()
        {
            destroyed = true;
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name;
        }

        public static bool operator ==(Object x, Object y)
        {
            var xNull = ReferenceEquals(x, null) || x.destroyed;
            var yNull = ReferenceEquals(y, null) || y.destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null;
        }
    }
}
