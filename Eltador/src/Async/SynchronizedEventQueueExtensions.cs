/*
 * Helpers that let callers await work run through an ISynchronizedEventQueue. Each helper wraps
 * the caller's work in a delegate given to Publish, and FlushAsync and PublishAsync tie a
 * TaskCompletionSource to the moment the queue runs that delegate.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Async
{
    public static class SynchronizedEventQueueExtensions
    {
        public static Task FlushAsync(this ISynchronizedEventQueue eventQueue)
        {
            // RunContinuationsAsynchronously keeps code that awaits the flush from running inline
            // inside the queue's delegate when SetResult is called.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            eventQueue.Publish(() =>
            {
                tcs.SetResult(null);
                return Task.CompletedTask;
            });
            return tcs.Task;
        }

        public static void Invoke<TArgs>(
            this ISynchronizedEventQueue eventQueue,
            EventHandler<TArgs> eventHandler,
            object sender,
            TArgs args
        )
            where TArgs : AsyncEventArgs
        {
            eventQueue.Publish(async () => await eventHandler.InvokeAsync(sender, args));
        }

        public static Task<T> PublishAsync<T>(
            this ISynchronizedEventQueue eventQueue,
            Func<Task<T>> eventInvocation
        )
        {
            // Unlike FlushAsync, this uses default options, so continuations of awaiters may run
            // synchronously on the queue when the result is set.
            var tcs = new TaskCompletionSource<T>();
            eventQueue.Publish(async () =>
            {
                try
                {
                    var value = await eventInvocation();
                    tcs.SetResult(value);
                }
                catch (Exception e)
                {
                    // Failures of the invocation end up on the returned task instead of escaping
                    // into the queue's delegate.
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }
    }
}
