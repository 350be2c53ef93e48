// Replacement for UniRx's awaiter of a Coroutine: resumes when the coroutine has ended.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx
{
    public static class CoroutineAsyncExtensions
    {
        public static TaskAwaiter GetAwaiter(this Coroutine coroutine)
        {
            return Task.Run(async () =>
            {
                while (!coroutine.IsDone)
                {
                    await Task.Delay(5);
                }
            }).GetAwaiter();
        }
    }
}
