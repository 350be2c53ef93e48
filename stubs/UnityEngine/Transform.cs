// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy and plain position values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized]
        internal List<Transform> Children = new List<Transform>();

        [NonSerialized]
        private Transform _parent;

        /// <summary>
        /// Unlike Unity, these values are stored independently: setting one never updates the
        /// others or follows the parent.
        /// </summary>
        public Vector3 position { get; set; }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 eulerAngles { get; set; }

        public Vector3 localEulerAngles { get; set; }

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index)
        {
            return Children[index];
        }

        public void SetParent(Transform newParent)
        {
            _parent?.Children.Remove(this);
            _parent = newParent;
            newParent?.Children.Add(this);
        }

        /// <summary>
        /// worldPositionStays is ignored here, whereas Unity adjusts the local values to keep the
        /// world pose when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            SetParent(newParent);
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }

            _parent.Children.Remove(this);
            _parent.Children.Insert(Mathf.Clamp(index, 0, _parent.Children.Count), this);
        }

        public int GetSiblingIndex()
        {
            return _parent == null ? 0 : _parent.Children.IndexOf(this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        /// <summary>
        /// Empty in this stub; Unity rotates the transform to face the target.
        /// </summary>
        public void LookAt(Transform target)
        {
        }

        public IEnumerator GetEnumerator()
        {
            return Children.ToList().GetEnumerator();
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in Children.ToList())
            {
                foreach (var t in child.SelfAndDescendants())
                {
                    yield return t;
                }
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition { get; set; }

        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }

        public Vector2 anchorMin { get; set; }

        public Vector2 anchorMax { get; set; }

        public Vector2 pivot { get; set; }

        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
    }
}
