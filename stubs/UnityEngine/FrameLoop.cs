// The frame loop of the engine stand-in: the host ticks it as the Unity player would, and it calls
// Awake, OnEnable, Start, Update and OnDisable, advances coroutines and runs main-thread continuations.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> Messages = new ConcurrentDictionary<(Type, string), MethodInfo>();

        /// <summary>The main thread's context once the host runs the loop; null before.</summary>
        public static MainThreadContext Context { get; private set; }

        public static int FrameCount { get; private set; }

        public static float Time { get; private set; }

        /// <summary>
        /// Each tick adds this fixed step to Time, while Unity's deltaTime measures the real length
        /// of the last frame. A WaitForSeconds(1) therefore resumes after 60 ticks, however long
        /// those ticks take.
        /// </summary>
        public static float DeltaTime { get; private set; } = 1f / 60f;

        private static bool _ownThread;

        private static Thread _mainThread;

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void Start()
        {
            _mainThread = Thread.CurrentThread;
            Context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>
        /// Starts a frame loop on a thread of its own unless the host already runs one, as when a library
        /// awaits a coroutine without a player.
        /// </summary>
        public static void EnsureRunning()
        {
            lock (Messages)
            {
                if (Context != null)
                {
                    return;
                }

                using (var started = new ManualResetEventSlim())
                {
                    _ownThread = true;
                    var thread = new Thread(() =>
                    {
                        Start();
                        started.Set();
                        while (true)
                        {
                            Tick();
                            Thread.Sleep(5);
                        }
                    }) { IsBackground = true, Name = "Main thread" };
                    thread.Start();
                    started.Wait();
                }
            }
        }

        /// <summary>
        /// Runs frames until <paramref name="until"/> is true or the timeout passes; true if it became true.
        /// When the loop already runs on a thread of its own, it waits for that loop's frames instead.
        /// </summary>
        public static bool Run(Func<bool> until, TimeSpan timeout)
        {
            if (Context == null)
            {
                Start();
            }

            if (_ownThread && Thread.CurrentThread != _mainThread)
            {
                var check = until;
                until = () =>
                {
                    using (var checkedOnMain = new ManualResetEventSlim())
                    {
                        var result = false;
                        Context.Post(_ =>
                        {
                            try
                            {
                                result = check();
                            }
                            finally
                            {
                                checkedOnMain.Set();
                            }
                        }, null);
                        checkedOnMain.Wait();
                        return result;
                    }
                };
            }

            var started = DateTime.UtcNow;
            while (!until())
            {
                if (DateTime.UtcNow - started > timeout)
                {
                    return false;
                }

                if (!_ownThread)
                {
                    Tick();
                }

                Thread.Sleep(5);
            }

            return true;
        }

        /// <summary>One frame.</summary>
        public static void Tick()
        {
            // A frame here sends only Start, Update and LateUpdate. The loop never sends
            // FixedUpdate, which Unity calls on its physics steps.
            FrameCount++;
            Time += DeltaTime;
            Context?.Drain();

            foreach (var behaviour in Snapshot())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            foreach (var behaviour in Snapshot())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Call(behaviour, "Update");
                }
            }

            List<Coroutine> coroutines;
            lock (Coroutines)
            {
                coroutines = Coroutines.ToList();
            }

            foreach (var coroutine in coroutines)
            {
                Step(coroutine);
            }

            foreach (var behaviour in Snapshot())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Call(behaviour, "LateUpdate");
                }
            }

            Context?.Drain();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = owner };
            coroutine.Stack.Push(routine);
            lock (Coroutines)
            {
                Coroutines.Add(coroutine);
            }

            // Off the main thread the loop takes the first step on its next frame.
            if (Thread.CurrentThread == _mainThread)
            {
                Step(coroutine);
            }

            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null)
            {
                return;
            }

            coroutine.IsDone = true;
            lock (Coroutines)
            {
                Coroutines.Remove(coroutine);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            List<Coroutine> owned;
            lock (Coroutines)
            {
                owned = Coroutines.Where(c => c.Owner == (object)owner).ToList();
            }

            owned.ForEach(StopCoroutine);
        }

        /// <summary>
        /// Invoke runs as a coroutine in this stub, so StopAllCoroutines also cancels a pending
        /// call. In Unity, StopAllCoroutines leaves Invoke calls pending.
        /// </summary>
        internal static IEnumerator InvokeLater(MonoBehaviour owner, string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Call(owner, methodName);
        }

        internal static void Added(Component component)
        {
            if (!(component is MonoBehaviour behaviour))
            {
                return;
            }

            lock (Behaviours)
            {
                Behaviours.Add(behaviour);
            }

            if (behaviour.gameObject.activeInHierarchy)
            {
                Activate(behaviour);
            }
        }

        internal static void ActiveChanged(GameObject gameObject)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    Activate(behaviour);
                }
                else if (behaviour.awoken && behaviour.enabled)
                {
                    Deactivate(behaviour);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mono) || !mono.gameObject.activeInHierarchy || !mono.awoken)
            {
                return;
            }

            Call(mono, mono.enabled ? "OnEnable" : "OnDisable");
        }

        private static void Activate(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }

            if (behaviour.enabled)
            {
                Call(behaviour, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour behaviour)
        {
            Call(behaviour, "OnDisable");
            StopAllCoroutines(behaviour);
        }

        private static List<MonoBehaviour> Snapshot()
        {
            lock (Behaviours)
            {
                Behaviours.RemoveAll(b => b == null);
                return Behaviours.ToList();
            }
        }

        private static void Call(MonoBehaviour behaviour, string message)
        {
            var method = Messages.GetOrAdd((behaviour.GetType(), message), key =>
            {
                for (var type = key.Item1; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var found = type.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (found != null)
                    {
                        return found;
                    }
                }

                return null;
            });

            if (method == null)
            {
                return;
            }

            try
            {
                var result = method.Invoke(behaviour, null);
                if (result is IEnumerator routine)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static void Step(Coroutine coroutine)
        {
            if (coroutine.IsDone)
            {
                return;
            }

            if (coroutine.Owner == null)
            {
                StopCoroutine(coroutine);
                return;
            }

            switch (coroutine.Waiting)
            {
                case WaitForSeconds _ when Time < coroutine.ResumeAt:
                case AsyncOperation operation when !operation.isDone:
                case Coroutine nested when !nested.IsDone:
                    return;
            }

            coroutine.Waiting = null;
            while (coroutine.Stack.Count > 0)
            {
                var top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    StopCoroutine(coroutine);
                    return;
                }

                if (!moved)
                {
                    coroutine.Stack.Pop();
                    continue;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        coroutine.Stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        coroutine.Waiting = wait;
                        coroutine.ResumeAt = Time + wait.Seconds;
                        return;
                    case WaitForSecondsRealtime wait:
                        coroutine.Stack.Push(WaitRealtime(wait.Seconds));
                        return;
                    // Any other yielded value resumes on the next tick's coroutine pass. Yields
                    // that Unity times to the end of the frame or to a physics step are therefore
                    // treated here like null.
                    default:
                        coroutine.Waiting = top.Current;
                        return;
                }
            }

            StopCoroutine(coroutine);
        }

        private static IEnumerator WaitRealtime(float seconds)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < until)
            {
                yield return null;
            }
        }

        /// <summary>Queues continuations posted to the main thread until the next frame runs them.</summary>
        public sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Enqueue((d, state));
            }

            /// <summary>
            /// This runs the callback at once on the calling thread, even off the main thread.
            /// Unity's main-thread context queues a Send from another thread for the main thread
            /// and blocks until it has run.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            internal void Drain()
            {
                var count = _queue.Count;
                while (count-- > 0 && _queue.TryDequeue(out var item))
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
