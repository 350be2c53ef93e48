// Replacement for DOTween: a tween ends at once with its final value.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween here ignores its duration, delay and ease: one post to FrameLoop's context sets the
    /// end value, then runs OnComplete.
    /// </summary>
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Linear = 1,
    }

    public class Tweener
    {
        private readonly Action _finish;
        private TweenCallback _onComplete;
        private bool _finished;

        internal Tweener(Action finish)
        {
            _finish = finish;
            FrameLoop.EnsureRunning();
            FrameLoop.Context.Post(_ => Finish(), null);
        }

        public Tweener SetDelay(float delay) => this;

        public Tweener SetEase(Ease ease) => this;

        public Tweener OnComplete(TweenCallback action)
        {
            _onComplete = action;
            return this;
        }

        public void Kill(bool complete = false)
        {
            if (complete)
            {
                Finish();
            }

            _finished = true;
        }

        private void Finish()
        {
            if (_finished)
            {
                return;
            }

            _finished = true;
            _finish();
            _onComplete?.Invoke();
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return new Tweener(() => onVirtualUpdate(to));
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new Tweener(() => target.alpha = endValue);
        }

        public static int DOKill(this CanvasGroup target, bool complete = false)
        {
            return 0;
        }
    }
}
