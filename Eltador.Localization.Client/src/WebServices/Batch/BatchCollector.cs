namespace Eltador.WebServices.Batch;

/// <summary>
/// Collects single requests into batches: a batch runs as soon as it holds the batch size, or a short moment after its
/// first request when fewer come. Each caller gets the result for its own request.
/// </summary>
public class BatchCollector<TRequest, TResult>
{
    /// <summary>
    /// How long a batch waits for more requests after its first one.
    /// </summary>
    private static readonly TimeSpan CollectionWindow = TimeSpan.FromMilliseconds(10);

    private readonly Func<IReadOnlyList<TRequest>, Task<IReadOnlyList<TResult>>> _execute;
    private readonly int _batchSize;
    private readonly Lock _lock = new();
    private List<(TRequest Request, TaskCompletionSource<TResult> Completion)> _pending = new();

    public BatchCollector(Func<IReadOnlyList<TRequest>, Task<IReadOnlyList<TResult>>> execute, int batchSize)
    {
        _execute = execute;
        _batchSize = batchSize;
    }

    public Task<TResult> GetResponseAsync(TRequest request)
    {
        var completion = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        List<(TRequest Request, TaskCompletionSource<TResult> Completion)> full = null;
        var first = false;
        lock (_lock)
        {
            _pending.Add((request, completion));
            first = _pending.Count == 1;
            if (_pending.Count >= _batchSize)
            {
                full = TakePending();
            }
        }

        if (full != null)
        {
            _ = RunAsync(full);
        }
        else if (first)
        {
            _ = FlushLaterAsync();
        }

        return completion.Task;
    }

    private async Task FlushLaterAsync()
    {
        await Task.Delay(CollectionWindow).ConfigureAwait(false);
        List<(TRequest Request, TaskCompletionSource<TResult> Completion)> batch;
        lock (_lock)
        {
            batch = TakePending();
        }

        if (batch.Count > 0)
        {
            await RunAsync(batch).ConfigureAwait(false);
        }
    }

    private List<(TRequest Request, TaskCompletionSource<TResult> Completion)> TakePending()
    {
        var batch = _pending;
        _pending = new();
        return batch;
    }

    private async Task RunAsync(List<(TRequest Request, TaskCompletionSource<TResult> Completion)> batch)
    {
        try
        {
            var results = await _execute(batch.Select(item => item.Request).ToList()).ConfigureAwait(false);
            for (var i = 0; i < batch.Count; i++)
            {
                batch[i].Completion.TrySetResult(results[i]);
            }
        }
        catch (Exception exception)
        {
            foreach (var item in batch)
            {
                item.Completion.TrySetException(exception);
            }
        }
    }
}
