/*
 * Turns Unity's 3D collision and trigger messages on this GameObject into public Action fields
 * that other code can subscribe to. Each message method passes the Collider found on this
 * GameObject as the sender, along with the other collider or collision data Unity supplied. Each
 * field starts as an empty delegate, so a callback with no subscribers still runs without error.
 */
namespace SDK.Tools.ColliderDetector
{
    using System;
    using UnityEngine;

    public class ColliderTrigger : MonoBehaviour
    {
        /// <summary>
        /// Subscribers should add with += so the empty default stays in the chain and the field is
        /// never invoked as null.
        /// </summary>
        public Action<Collider, Collider> OnTriggerEnterEvent = delegate (Collider sender, Collider targetCollider) {  };
        public Action<Collider, Collider> OnTriggerExitEvent = delegate (Collider sender, Collider targetCollider) {  };
        public Action<Collider, Collider> OnTriggerStayEvent = delegate (Collider sender, Collider targetCollider) {  };
        public Action<Collider, Collision> OnCollisionEnterEvent = delegate (Collider sender, Collision targetCollision) {  };
        public Action<Collider, Collision> OnCollisionExitEvent = delegate (Collider sender, Collision targetCollision) {  };
        public Action<Collider, Collision> OnCollisionStayEvent = delegate (Collider sender, Collision targetCollision) {  };

        /// <summary>
        /// GetComponent runs on every callback and returns the first Collider on this GameObject.
        /// With several colliders, the sender may not be the one that touched.
        /// </summary>
        protected virtual void OnCollisionEnter(Collision other)
        {
            OnCollisionEnterEvent(GetComponent<Collider>(), other);
        }

        protected virtual void OnCollisionExit(Collision other)
        {
            OnCollisionExitEvent(GetComponent<Collider>(), other);
        }

        protected virtual void OnCollisionStay(Collision other)
        {
            OnCollisionStayEvent(GetComponent<Collider>(), other);
        }

        /// <summary>
        /// An override that does not call base stops this event from firing.
        /// </summary>
        protected virtual void OnTriggerEnter(Collider other)
        {
            OnTriggerEnterEvent(GetComponent<Collider>(), other);
        }

        protected virtual void OnTriggerExit(Collider other)
        {
            OnTriggerExitEvent(GetComponent<Collider>(), other);
        }

        protected virtual void OnTriggerStay(Collider other)
        {
            OnTriggerStayEvent(GetComponent<Collider>(), other);
        }
    }
}
