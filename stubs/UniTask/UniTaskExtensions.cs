// Replacement for UniTask 1.x's UniTaskExtensions: a UniTask as a coroutine.
using System;
using System.Collections;

namespace UniRx.Async
{
    public static class UniTaskExtensions
    {
        public static IEnumerator ToCoroutine(this UniTask task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }

            task.GetAwaiter().GetResult();
        }

        public static IEnumerator ToCoroutine<T>(this UniTask<T> task, Action<T> resultHandler = null)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }

            var result = task.Result;
            resultHandler?.Invoke(result);
        }
    }
}
