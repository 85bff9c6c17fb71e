namespace Eltador.WebServices.Batch;

public static class BatchCollectors
{
    /// <summary>
    /// Starts a <see cref="BatchCollector{TRequest, TResult}"/> whose requests and responses are matched by a
    /// <typeparamref name="TKey"/>.
    /// </summary>
    public static BatchCollectorBuilder<TKey, TRequest, TResponse, TResult> Create<TKey, TRequest, TResponse, TResult>()
    {
        return new BatchCollectorBuilder<TKey, TRequest, TResponse, TResult>();
    }
}
