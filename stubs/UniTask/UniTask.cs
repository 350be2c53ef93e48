// Replacement for UniTask 1.x's UniTask: an awaitable over System.Threading.Tasks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UniRx.Async.CompilerServices;

namespace UniRx.Async
{
    /// <summary>
    /// UniTask and UniTask&lt;T&gt; wrap a Task, and a default value stands for a completed one,
    /// giving default(T) as its result. Awaiting uses the plain TaskAwaiter, so a continuation
    /// resumes in the captured synchronization context, not at a player-loop timing.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task _task;

        public UniTask(Task task)
        {
            _task = task;
        }

        public static UniTask CompletedTask => new UniTask(Task.CompletedTask);

        public bool IsCompleted => AsTask().IsCompleted;

        public Task AsTask()
        {
            return _task ?? Task.CompletedTask;
        }

        public TaskAwaiter GetAwaiter()
        {
            return AsTask().GetAwaiter();
        }

        public static UniTask<T> FromResult<T>(T value)
        {
            return new UniTask<T>(Task.FromResult(value));
        }

        public static YieldAwaitable Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            return new YieldAwaitable(timing);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            // ignoreTimeScale and delayTiming are ignored, so this is a plain Task.Delay in real
            // time.
            return new UniTask(Task.Delay(millisecondsDelay, cancellationToken));
        }

        public static SwitchToMainThreadAwaitable SwitchToMainThread()
        {
            return new SwitchToMainThreadAwaitable();
        }

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool()
        {
            return new SwitchToThreadPoolAwaitable();
        }

        public static SwitchToThreadPoolAwaitable SwitchToTaskPool()
        {
            return new SwitchToThreadPoolAwaitable();
        }

        public static async UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks)
        {
            return await Task.WhenAll(tasks.Select(t => t.AsTask()));
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            return new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
        }

        public static implicit operator Task(UniTask task)
        {
            return task.AsTask();
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;

        public UniTask(Task<T> task)
        {
            _task = task;
        }

        public UniTask(T result)
        {
            _task = Task.FromResult(result);
        }

        public bool IsCompleted => AsTask().IsCompleted;

        public T Result => AsTask().GetAwaiter().GetResult();

        public Task<T> AsTask()
        {
            return _task ?? Task.FromResult(default(T));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return AsTask().GetAwaiter();
        }

        public static implicit operator UniTask(UniTask<T> task)
        {
            return new UniTask(task.AsTask());
        }

        public static implicit operator Task<T>(UniTask<T> task)
        {
            return task.AsTask();
        }
    }
}
