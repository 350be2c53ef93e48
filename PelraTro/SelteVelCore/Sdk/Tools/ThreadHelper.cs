/*
 * Runs work off the main thread: StartThread moves to the thread pool and then invokes the action,
 * so the action must not use Unity APIs that need the main thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UniRx.Async;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk.Tools {
    public static class ThreadHelper
    {
        private static readonly CancellationTokenSource CancellationToken;

        static ThreadHelper()
        {
            CancellationToken = new CancellationTokenSource();
            Application.quitting += ApplicationQuitting;
        }

        private static void Update()
        {
        }

        private static void ApplicationQuitting() {
            CancellationToken.Cancel();
        }



        public static async Task StartThread(Action onThread)
        {
            await UniTask.SwitchToThreadPool();
            // A null action does nothing, and the returned task completes once the action returns.
            onThread?.Invoke();
        }
    }
}
