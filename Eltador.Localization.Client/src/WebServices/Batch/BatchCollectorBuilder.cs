/*
 * Collects the key selectors, the batch call, a response converter and a batch size, and Build
 * turns them into the function a BatchCollector calls for each batch. Responses are matched to
 * requests by key, so they may come back in any order, and a request whose key has no response
 * gets the default result. Build copies the fields, so setter calls made after it do not change a
 * collector already built.
 */
namespace Eltador.WebServices.Batch;

/// <summary>
/// Configures a <see cref="BatchCollector{TRequest, TResult}"/>: how requests and responses are keyed, the call that
/// handles one batch, how a response becomes a result, and the largest batch.
/// </summary>
public class BatchCollectorBuilder<TKey, TRequest, TResponse, TResult>
{
    private Func<TRequest, TKey> _requestKey;
    private Func<TResponse, TKey> _responseKey;
    private Func<IEnumerable<TRequest>, Task<IEnumerable<TResponse>>> _executionCallback;
    /// <summary>
    /// The default cast works only when a response already is a TResult; otherwise each converted
    /// response throws InvalidCastException.
    /// </summary>
    private Func<TResponse, TResult> _responseConverter = response => (TResult)(object)response;
    private int _batchSize = 100;

    public BatchCollectorBuilder<TKey, TRequest, TResponse, TResult> UseRequestKey(Func<TRequest, TKey> requestKey)
    {
        _requestKey = requestKey;
        return this;
    }

    public BatchCollectorBuilder<TKey, TRequest, TResponse, TResult> UseResponseKey(Func<TResponse, TKey> responseKey)
    {
        _responseKey = responseKey;
        return this;
    }

    public BatchCollectorBuilder<TKey, TRequest, TResponse, TResult> UseExecutionCallback(Func<IEnumerable<TRequest>, Task<IEnumerable<TResponse>>> executionCallback)
    {
        _executionCallback = executionCallback;
        return this;
    }

    public BatchCollectorBuilder<TKey, TRequest, TResponse, TResult> UseResponseConverter(Func<TResponse, TResult> responseConverter)
    {
        _responseConverter = responseConverter;
        return this;
    }

    public BatchCollectorBuilder<TKey, TRequest, TResponse, TResult> UseBatchSize(int batchSize)
    {
        _batchSize = batchSize;
        return this;
    }

    public BatchCollector<TRequest, TResult> Build()
    {
        // The request key, response key and execution callback must be set before Build, or every
        // batch fails.
        var requestKey = _requestKey;
        var responseKey = _responseKey;
        var executionCallback = _executionCallback;
        var responseConverter = _responseConverter;

        // Runs one batch and hands each request the converted response with the same key (default when none came).
        async Task<IReadOnlyList<TResult>> ExecuteAsync(IReadOnlyList<TRequest> requests)
        {
            var responses = new Dictionary<TKey, TResponse>();
            foreach (var response in await executionCallback(requests).ConfigureAwait(false))
            {
                // TryAdd keeps the first response for a key; for keys A, A, B the second A is
                // dropped.
                responses.TryAdd(responseKey(response), response);
            }

            // Results follow the order of the requests, because BatchCollector pairs result i with
            // request i.
            return requests
                .Select(request => responses.TryGetValue(requestKey(request), out var response) ? responseConverter(response) : default)
                .ToList();
        }

        return new BatchCollector<TRequest, TResult>(ExecuteAsync, _batchSize);
    }
}
