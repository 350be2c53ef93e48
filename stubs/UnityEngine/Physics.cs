// Stand-in for Unity's physics types: colliders exist, nothing collides.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }

        /// <summary>
        /// Ignores position and returns the transform's position; Unity returns the nearest point
        /// on the collider.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => transform.position;

        public Vector3 ClosestPointOnBounds(Vector3 position) => transform.position;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }

        public GameObject gameObject => collider?.gameObject;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }

        public GameObject gameObject => collider?.gameObject;
    }
}
