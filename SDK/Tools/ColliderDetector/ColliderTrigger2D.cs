/*
 * Relays Unity's 2D physics messages (collision enter, exit and stay, and trigger enter, exit and
 * stay) to public Action fields, following the 3D ColliderTrigger pattern. Each handler looks up
 * this GameObject's Collider2D and passes it as the sender, with the other Collider2D or the
 * Collision2D as the second argument. The empty default delegates mean Unity can call any handler
 * before anyone subscribes.
 */
namespace SDK.Tools.ColliderDetector
{
    using System;
    using UnityEngine;

    public class ColliderTrigger2D : MonoBehaviour
    {
        /// <summary>
        /// Assigning with = instead of += drops any earlier subscribers, and assigning null makes
        /// the next callback throw.
        /// </summary>
        public Action<Collider2D, Collider2D> OnTriggerEnter2DEvent = delegate (Collider2D sender, Collider2D targetCollider) {  };
        public Action<Collider2D, Collider2D> OnTriggerExit2DEvent = delegate (Collider2D sender, Collider2D targetCollider) {  };
        public Action<Collider2D, Collider2D> OnTriggerStay2DEvent = delegate (Collider2D sender, Collider2D targetCollider) {  };
        public Action<Collider2D, Collision2D> OnCollisionEnter2DEvent = delegate (Collider2D sender, Collision2D targetCollision) {  };
        public Action<Collider2D, Collision2D> OnCollisionExit2DEvent = delegate (Collider2D sender, Collision2D targetCollision) {  };
        public Action<Collider2D, Collision2D> OnCollisionStay2DEvent = delegate (Collider2D sender, Collision2D targetCollision) {  };

        /// <summary>
        /// Sender is the first Collider2D on this GameObject, fetched on every call. It can be null
        /// if none is attached.
        /// </summary>
        protected virtual void OnCollisionEnter2D(Collision2D other)
        {
            OnCollisionEnter2DEvent(GetComponent<Collider2D>(), other);
        }

        protected virtual void OnCollisionExit2D(Collision2D other)
        {
            OnCollisionExit2DEvent(GetComponent<Collider2D>(), other);
        }

        protected virtual void OnCollisionStay2D(Collision2D other)
        {
            OnCollisionStay2DEvent(GetComponent<Collider2D>(), other);
        }

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            OnTriggerEnter2DEvent(GetComponent<Collider2D>(), other);
        }

        protected virtual void OnTriggerExit2D(Collider2D other)
        {
            OnTriggerExit2DEvent(GetComponent<Collider2D>(), other);
        }

        /// <summary>
        /// Stay callbacks can fire every physics step, so each one repeats the GetComponent lookup.
        /// </summary>
        protected virtual void OnTriggerStay2D(Collider2D other)
        {
            OnTriggerStay2DEvent(GetComponent<Collider2D>(), other);
        }
    }
}
