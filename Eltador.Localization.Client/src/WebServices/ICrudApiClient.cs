namespace Eltador.WebServices;

/// <summary>
/// Reads and writes the records of one web-service collection, with separate request types for create, ensure and
/// patch.
/// </summary>
public interface ICrudApiClient<TResponse, TCreate, TEnsure, TPatch, TFilter> : IReadOnlyApiClient<TResponse, TFilter>
{
    Task<TResponse> CreateAsync(TCreate request, CancellationToken cancellationToken = default);

    Task<ICollection<TResponse>> CreateRangeAsync(IEnumerable<TCreate> requests, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates the record or replaces the one with the same key.
    /// </summary>
    Task<TResponse> EnsureAsync(TEnsure request, CancellationToken cancellationToken = default);

    Task<ICollection<TResponse>> EnsureRangeAsync(IEnumerable<TEnsure> requests, CancellationToken cancellationToken = default);

    Task<TResponse> PatchAsync(TPatch request, CancellationToken cancellationToken = default);

    Task<ICollection<TResponse>> PatchRangeAsync(IEnumerable<TPatch> requests, CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(Guid guid, CancellationToken cancellationToken = default);

    Task<int> DeleteRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default);
}
