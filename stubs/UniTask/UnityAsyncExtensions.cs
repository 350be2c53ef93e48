// Replacement for UniTask 1.x's UnityAsyncExtensions: awaiters for the engine's async operations.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace UniRx.Async
{
    public static class UnityAsyncExtensions
    {
        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            return new AsyncOperationAwaiter(asyncOperation);
        }

        public struct AsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            private readonly AsyncOperation _asyncOperation;

            public AsyncOperationAwaiter(AsyncOperation asyncOperation)
            {
                _asyncOperation = asyncOperation;
            }

            public bool IsCompleted => _asyncOperation.isDone;

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                _asyncOperation.completed += _ => continuation();
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }

        public static UnityWebRequestAsyncOperationAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
        {
            return new UnityWebRequestAsyncOperationAwaiter(asyncOperation);
        }

        public struct UnityWebRequestAsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            private readonly UnityWebRequestAsyncOperation _asyncOperation;

            public UnityWebRequestAsyncOperationAwaiter(UnityWebRequestAsyncOperation asyncOperation)
            {
                _asyncOperation = asyncOperation;
            }

            public bool IsCompleted => _asyncOperation.isDone;

            public UnityWebRequest GetResult()
            {
                return _asyncOperation.webRequest;
            }

            public void OnCompleted(Action continuation)
            {
                _asyncOperation.completed += _ => continuation();
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }
}
