namespace Eltador.WebServices;

/// <summary>
/// Reads the records of one web-service collection.
/// </summary>
public interface IReadOnlyApiClient<TResponse, TFilter>
{
    Task<TResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default);

    Task<ICollection<TResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default);

    /// <summary>
    /// The keys of the records that match the filter.
    /// </summary>
    Task<ICollection<Guid>> GetKeysAsync(TFilter filter, CancellationToken cancellationToken = default);

    Task<ICollection<TResponse>> GetAllAsync(CancellationToken cancellationToken = default);

    Task<ICollection<TResponse>> FilterAsync(TFilter filter, CancellationToken cancellationToken = default);

    Task<PaginationResult<TResponse>> PageAsync(PageOptions pageOptions, CancellationToken cancellationToken = default);

    Task<PaginationResult<TResponse>> PageAsync(TFilter filter, PageOptions pageOptions, CancellationToken cancellationToken = default);
}
