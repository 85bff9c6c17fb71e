/*
 * Adapts a WPF Dispatcher to IDispatcher, exposing its synchronous and asynchronous invoke calls
 * as plain results and Tasks. It also adds a timer handle and thread checks. Subclasses supply
 * only the error message used by VerifyAccess.
 */
using Eltador.Execution;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Eltador
{
    public abstract class DispatcherWrapper : IDispatcher
    {
        public Dispatcher Dispatcher { get; }
        public bool HasShutdownStarted => Dispatcher.HasShutdownStarted;
        protected abstract string AccessErrorMessage { get; }

        protected DispatcherWrapper(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        public T Invoke<T>(Func<T> func)
        {
            return Dispatcher.Invoke(func);
        }

        public Task InvokeAsync(Action action)
        {
            return Dispatcher.InvokeAsync(action).Task;
        }

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            return Dispatcher.InvokeAsync(func).Task;
        }

        /// <summary>
        /// On the dispatcher thread the action runs inline and a completed task is returned, so
        /// exceptions reach the caller directly. On any other thread it is queued like InvokeAsync.
        /// </summary>
        public Task InvokeAsyncIfNecessary(Action action)
        {
            if (CheckAccess())
            {
                action();
                return Task.FromResult(true);
            }

            return InvokeAsync(action);
        }

        /// <summary>
        /// This DispatcherTimer constructor starts the timer at once. The callback runs at
        /// Background priority on every tick until the returned handle is disposed, which stops it.
        /// </summary>
        public IDisposable StartBackgroundTimer(TimeSpan interval, Action action)
        {
            return new DisposableTimer(new DispatcherTimer(interval, DispatcherPriority.Background, (sender, args) => action(), Dispatcher));
        }

        /// <summary>
        /// The cancellable synchronous overloads run at Send priority; the asynchronous ones below
        /// run at Normal.
        /// </summary>
        public void Invoke(Action action, System.Threading.CancellationToken cancellationToken)
        {
            Dispatcher.Invoke(action, DispatcherPriority.Send, cancellationToken);
        }

        public void Invoke(Func<Task> function, System.Threading.CancellationToken cancellationToken = default)
        {
            // Blocks the caller until the task returned by the function completes, rethrowing its
            // exception unwrapped.
            Dispatcher.Invoke(function, DispatcherPriority.Send, cancellationToken).GetAwaiter().GetResult();
        }

        public T Invoke<T>(Func<T> func, System.Threading.CancellationToken cancellationToken)
        {
            return Dispatcher.Invoke(func, DispatcherPriority.Send, cancellationToken);
        }

        public Task InvokeAsync(Action action, System.Threading.CancellationToken cancellationToken)
        {
            return Dispatcher.InvokeAsync(action, DispatcherPriority.Normal, cancellationToken).Task;
        }

        public Task InvokeAsync(Func<Task> function, System.Threading.CancellationToken cancellationToken = default)
        {
            // Unwrap makes the returned task follow the inner task, not just the call that started
            // it.
            return Dispatcher.InvokeAsync(function, DispatcherPriority.Normal, cancellationToken).Task.Unwrap();
        }

        /// <summary>
        /// Queues the action without waiting and without returning a task.
        /// </summary>
        public void Post(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        public bool CheckAccess()
        {
            return Dispatcher.CheckAccess();
        }

        public void VerifyAccess()
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException(AccessErrorMessage);
            }
        }

        private class DisposableTimer : IDisposable
        {
            private readonly DispatcherTimer _timer;

            public DisposableTimer(DispatcherTimer timer)
            {
                _timer = timer;
            }

            public void Dispose()
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Two wrappers are equal when they wrap the same Dispatcher instance, whatever their
        /// subclass.
        /// </summary>
        public bool Equals(IDispatcher other)
        {
            return other is DispatcherWrapper wrapper && wrapper.Dispatcher == Dispatcher;
        }
    }
}
