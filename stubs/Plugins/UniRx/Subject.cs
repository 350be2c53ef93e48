// Replacement for UniRx's Subject<T>: hands on to System.Reactive's subject.
using System;

namespace UniRx
{
    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> _subject = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => _subject.OnNext(value);

        public void OnError(Exception error) => _subject.OnError(error);

        public void OnCompleted() => _subject.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);

        public void Dispose() => _subject.Dispose();
    }
}
