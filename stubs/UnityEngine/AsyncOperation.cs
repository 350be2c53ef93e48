// Stand-in for UnityEngine.AsyncOperation: an operation that finishes on its own.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        public float progress { get; protected set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                lock (this)
                {
                    if (!isDone)
                    {
                        _completed += value;
                        return;
                    }
                }

                value(this);
            }
            remove
            {
                lock (this)
                {
                    _completed -= value;
                }
            }
        }

        /// <summary>
        /// In Unity the engine finishes an operation. In this stub nothing does, until Complete is
        /// called.
        /// </summary>
        protected internal void Complete()
        {
            Action<AsyncOperation> callbacks;
            lock (this)
            {
                progress = 1f;
                isDone = true;
                callbacks = _completed;
                _completed = null;
            }

            callbacks?.Invoke(this);
        }
    }
}
