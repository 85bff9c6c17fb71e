using System;
using System.Collections.Generic;
using System.Threading;

namespace Eltador
{
    /// <summary>
    /// Extension methods for IObservable.
    /// </summary>
    public static class ObservableExtensions
    {
        /// <summary>
        /// With the synchronization context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="observable">The observable.</param>
        /// <returns><see cref="IObservable{TValue}" />.</returns>
        /// <exception cref="InvalidOperationException">No Synchronization context available.</exception>
        public static IObservable<TValue> WithSynchronizationContext<TValue>(this IObservable<TValue> observable)
        {
            // The context is captured from the calling thread at call time, so call this from the
            // thread that should receive notices. Pool threads usually have none, and then this
            // throws.
            var observer = new SynchronizationContextObserver<TValue>(SynchronizationContext.Current ?? throw new InvalidOperationException("No Synchronization context available."));
            // The wrapper stays subscribed to the source. Disposing a downstream subscription only
            // removes that observer from the wrapper.
            observable.Subscribe(observer);
            return observer;
        }

        /// <summary>
        /// With the synchronization context.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="observable">The observable.</param>
        /// <param name="synchronizationContext">The synchronization context.</param>
        /// <returns><see cref="IObservable{TValue}" />.</returns>
        public static IObservable<TValue> WithSynchronizationContext<TValue>(this IObservable<TValue> observable, SynchronizationContext synchronizationContext)
        {
            var observer = new SynchronizationContextObserver<TValue>(synchronizationContext);
            observable.Subscribe(observer);
            return observer;
        }

        /// <summary>
        /// Class <see cref="SynchronizationContextObserver{TValue}" />.
        /// Implements the <see cref="IObservable{TValue}" />.
        /// Implements the <see cref="IObserver{TValue}" />.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <seealso cref="IObservable{TValue}" />
        /// <seealso cref="IObserver{TValue}" />
        private class SynchronizationContextObserver<TValue> : IObservable<TValue>, IObserver<TValue>
        {
            /// <summary>
            /// The synchronization context.
            /// </summary>
            private SynchronizationContext synchronizationContext;

            /// <summary>
            /// The observers.
            /// </summary>
            private readonly List<IObserver<TValue>> _observers;

            /// <summary>
            /// Initializes a new instance of the <see cref="SynchronizationContextObserver{TValue}" /> class.
            /// </summary>
            /// <param name="synchronizationContext">The synchronization context.</param>
            public SynchronizationContextObserver(SynchronizationContext synchronizationContext)
            {
                this.synchronizationContext = synchronizationContext;

                // capacity of 1 is a reasonable guess
                _observers = new List<IObserver<TValue>>(1);
            }

            /// <inheritdoc />
            public void OnCompleted()
            {
                // Send is synchronous: the producer waits until every downstream observer has run
                // on the context.
                synchronizationContext.Send(OnCompleted, null);
            }

            /// <summary>
            /// Called when [completed].
            /// </summary>
            /// <param name="state">The state.</param>
            private void OnCompleted(object? state)
            {
                // The list has no lock. It is read here on the context's thread, while Subscribe
                // and Dispose touch it on whatever thread calls them.
                for (var index = 0; index < _observers.Count; index++)
                    _observers[index].OnCompleted();
            }

            /// <inheritdoc />
            public void OnError(Exception error)
            {
                synchronizationContext.Send(OnError, error);
            }

            /// <summary>
            /// Called when [error].
            /// </summary>
            /// <param name="error">The error.</param>
            private void OnError(object? error)
            {
                // Send passes the exception through as its untyped state argument.
                var exception = (Exception)error;
                for (var index = 0; index < _observers.Count; index++)
                    _observers[index].OnError(exception);
            }

            /// <inheritdoc />
            public void OnNext(TValue value)
            {
                synchronizationContext.Send(OnNext, value);
            }

            /// <summary>
            /// Called when [next].
            /// </summary>
            /// <param name="value">The value.</param>
            private void OnNext(object? value)
            {
                // The cast unboxes value types. A null reference value passes through as null.
                var aValue = (TValue)value;
                for (var index = 0; index < _observers.Count; index++)
                    _observers[index].OnNext(aValue);
            }

            /// <inheritdoc />
            public IDisposable Subscribe(IObserver<TValue> observer)
            {
                // The same observer subscribed twice is called twice per notice. Each Dispose
                // removes one entry.
                _observers.Add(observer);
                return new Subscription(this, observer);
            }

            /// <summary>
            /// Class <see cref="Subscription" />.
            /// Implements the <see cref="IDisposable" />.
            /// </summary>
            /// <seealso cref="IDisposable" />
            private class Subscription : IDisposable
            {
                /// <summary>
                /// The owner.
                /// </summary>
                private SynchronizationContextObserver<TValue> owner;

                /// <summary>
                /// The observer.
                /// </summary>
                private IObserver<TValue> observer;

                /// <summary>
                /// Initializes a new instance of the <see cref="Subscription" /> class.
                /// </summary>
                /// <param name="owner">The owner.</param>
                /// <param name="observer">The observer.</param>
                public Subscription(SynchronizationContextObserver<TValue> owner, IObserver<TValue> observer)
                {
                    this.owner = owner;
                    this.observer = observer;
                }

                /// <inheritdoc />
                public void Dispose()
                {
                    // List.Remove drops the first equal entry. When none is left it returns false,
                    // so a repeated Dispose does nothing.
                    owner._observers.Remove(observer);
                }
            }
        }
    }
}
