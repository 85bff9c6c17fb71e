/*
 * Runs published asynchronous callbacks one at a time, in publish order, on a background consumer
 * started by the constructor. Each callback runs inside the execution context captured when it was
 * published. Its exceptions are logged, so later callbacks still run.
 */
using System.Threading;
using System.Collections.Concurrent;
using Eltador.Async;

namespace Eltador;

public class SynchronizedEventQueue : ISynchronizedEventQueue
{
    private readonly ILogger _logger;
    private readonly BlockingCollection<(Func<Task> Invocation, ExecutionContext Context)> _queue = [];

    /// <summary>
    /// Starts the consumer, which runs until CompleteAdding has been called and the queue is empty.
    /// </summary>
    public SynchronizedEventQueue(ILogger logger = null)
    {
        _logger = logger ?? new EmptyLogger();
        _ = Task.Run(InvokeEventsAsync);
    }

    private async Task InvokeEventsAsync()
    {
        foreach ((var invocation, var context) in _queue.GetConsumingEnumerable())
        {
            try
            {
                // Awaiting each invocation before taking the next keeps callbacks from
                // overlapping.
                await context.Run(invocation).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }

    public void Publish(Func<Task> eventInvocation)
    {
        _queue.Add((eventInvocation, ExecutionContext.Capture()));
    }

    public void CompleteAdding()
    {
        _queue.CompleteAdding();
    }
}
