// Replacement for UniTask 1.x's thread-switching and yield awaitables.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UniRx.Async
{
    /// <summary>
    /// YieldAwaitable ignores its timing: it only posts the continuation to the host's main-thread
    /// context, or to the thread pool when that context is null. IsMainThread counts every thread
    /// as main while the context is null, so SwitchToMainThread then completes at once without
    /// moving.
    /// </summary>
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        EarlyUpdate = 1,
        FixedUpdate = 2,
        PreUpdate = 3,
        Update = 4,
        PreLateUpdate = 5,
        PostLateUpdate = 6,
        LastUpdate = 7,
    }

    /// <summary>The host's main-thread context; continuations that ask for the main thread are posted there.</summary>
    public static class PlayerLoopHelper
    {
        public static SynchronizationContext UnitySynchronizationContext => UnityEngine.FrameLoop.Context;

        public static bool IsMainThread => UnitySynchronizationContext == null || SynchronizationContext.Current == UnitySynchronizationContext;

        internal static void Post(Action continuation)
        {
            if (UnitySynchronizationContext != null)
            {
                UnitySynchronizationContext.Post(_ => continuation(), null);
            }
            else
            {
                ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
            }
        }
    }

    public readonly struct YieldAwaitable
    {
        private readonly PlayerLoopTiming _timing;

        public YieldAwaitable(PlayerLoopTiming timing)
        {
            _timing = timing;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter();
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                PlayerLoopHelper.Post(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                PlayerLoopHelper.Post(continuation);
            }
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter()
        {
            return new Awaiter();
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => PlayerLoopHelper.IsMainThread;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                PlayerLoopHelper.Post(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                PlayerLoopHelper.Post(continuation);
            }
        }
    }

    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter()
        {
            return new Awaiter();
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted => false;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
            }
        }
    }
}
