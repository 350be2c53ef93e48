// Replacement for Modest Tree's Unity3dAsyncAwaitUtil: awaiting yield instructions and coroutines,
// which run in the engine stand-in's frame loop and continue on its main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Awaiting any of these instructions or a coroutine starts it through CoroutineAwaiter, which
/// posts it to FrameLoop's context, steps it on the Runner component and resumes the awaiting
/// method once it ends, rethrowing any exception the coroutine raised.
/// </summary>
public static class Awaiters
{
    public static WaitForUpdate NextFrame => new WaitForUpdate();

    public static WaitForFixedUpdate FixedUpdate => new WaitForFixedUpdate();

    public static WaitForSeconds Seconds(float seconds) => new WaitForSeconds(seconds);

    public static WaitUntil Until(Func<bool> predicate) => new WaitUntil(predicate);
}

public class WaitForUpdate : CustomYieldInstruction
{
    public override bool keepWaiting => false;
}

public static class IEnumeratorAwaitExtensions
{
    public static CoroutineAwaiter GetAwaiter(this WaitForSeconds instruction) => CoroutineAwaiter.Run(Once(instruction));

    /// <summary>
    /// WaitForUpdate, WaitForEndOfFrame and WaitForFixedUpdate all yield null once here, where the
    /// library yields the instruction itself.
    /// </summary>
    public static CoroutineAwaiter GetAwaiter(this WaitForUpdate instruction) => CoroutineAwaiter.Run(Once(null));

    public static CoroutineAwaiter GetAwaiter(this WaitForEndOfFrame instruction) => CoroutineAwaiter.Run(Once(null));

    public static CoroutineAwaiter GetAwaiter(this WaitForFixedUpdate instruction) => CoroutineAwaiter.Run(Once(null));

    public static CoroutineAwaiter GetAwaiter(this WaitUntil instruction) => CoroutineAwaiter.Run(instruction);

    public static CoroutineAwaiter GetAwaiter(this IEnumerator coroutine) => CoroutineAwaiter.Run(coroutine);

    private static IEnumerator Once(object instruction)
    {
        yield return instruction;
    }
}

public static class TaskExtensions
{
    public static IEnumerator AsIEnumerator(this Task task)
    {
        while (!task.IsCompleted)
        {
            yield return null;
        }

        if (task.IsFaulted)
        {
            throw task.Exception.InnerException ?? task.Exception;
        }
    }
}

/// <summary>Runs a coroutine on the main thread and resumes the awaiting method there when it ends.</summary>
public sealed class CoroutineAwaiter : INotifyCompletion
{
    private Action _continuation;
    private Exception _exception;

    public bool IsCompleted { get; private set; }

    internal static CoroutineAwaiter Run(IEnumerator coroutine)
    {
        var awaiter = new CoroutineAwaiter();
        FrameLoop.EnsureRunning();
        // This always posts, even on the main thread, where the library starts the coroutine at
        // once.
        FrameLoop.Context.Post(_ => Runner.Instance.StartCoroutine(awaiter.Wrap(coroutine)), null);
        return awaiter;
    }

    public void GetResult()
    {
        if (_exception != null)
        {
            throw _exception;
        }
    }

    public void OnCompleted(Action continuation)
    {
        lock (this)
        {
            if (!IsCompleted)
            {
                _continuation = continuation;
                return;
            }
        }

        continuation();
    }

    /// <summary>Steps the coroutine and the ones it yields, so that an exception anywhere reaches the awaiting method.</summary>
    private IEnumerator Wrap(IEnumerator coroutine)
    {
        var stack = new Stack<IEnumerator>();
        stack.Push(coroutine);
        while (stack.Count > 0)
        {
            var top = stack.Peek();
            try
            {
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
            }
            catch (Exception e)
            {
                _exception = e;
                break;
            }

            if (top.Current is IEnumerator nested && !(top.Current is CustomYieldInstruction))
            {
                stack.Push(nested);
                continue;
            }

            yield return top.Current;
        }

        Action continuation;
        lock (this)
        {
            IsCompleted = true;
            continuation = _continuation;
        }

        continuation?.Invoke();
    }

    private sealed class Runner : MonoBehaviour
    {
        private static Runner _instance;

        public static Runner Instance => _instance != null
            ? _instance
            : _instance = new GameObject("AsyncCoroutineRunner").AddComponent<Runner>();
    }
}
