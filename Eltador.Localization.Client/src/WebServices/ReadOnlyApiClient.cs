using Eltador.Authentication;

namespace Eltador.WebServices;

/// <summary>
/// Reads a collection with the signed-in user's token: "{guid}", "filtered/range", "filtered/keys" and "paged".
/// </summary>
public class ReadOnlyApiClient<TResponse, TFilter> : ErrorHandlingAuthorizableApiClient, IReadOnlyApiClient<TResponse, TFilter>
{
    public ReadOnlyApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint, string relativeUri)
        : base(httpProviders, endpoint, relativeUri)
    {
    }

    public virtual Task<TResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default)
    {
        return Authorized.GetAsync<TResponse>($"{guid:D}", cancellationToken);
    }

    public virtual Task<ICollection<TResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default)
    {
        return Authorized.PostAsync<ICollection<TResponse>>(guids, "filtered/range", cancellationToken);
    }

    public virtual Task<ICollection<Guid>> GetKeysAsync(TFilter filter, CancellationToken cancellationToken = default)
    {
        return Authorized.PostAsync<ICollection<Guid>>(filter, "filtered/keys", cancellationToken);
    }

    public virtual async Task<ICollection<TResponse>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return (await PageAsync(PageOptions.LoadAll, cancellationToken).ConfigureAwait(false)).Values;
    }

    public virtual async Task<ICollection<TResponse>> FilterAsync(TFilter filter, CancellationToken cancellationToken = default)
    {
        return (await PageAsync(filter, PageOptions.LoadAll, cancellationToken).ConfigureAwait(false)).Values;
    }

    public virtual Task<PaginationResult<TResponse>> PageAsync(PageOptions pageOptions, CancellationToken cancellationToken = default)
    {
        return PageAsync(default, pageOptions, cancellationToken);
    }

    public virtual Task<PaginationResult<TResponse>> PageAsync(TFilter filter, PageOptions pageOptions, CancellationToken cancellationToken = default)
    {
        return Authorized.GetPagedAsync<TFilter, TResponse>(filter, pageOptions, "paged", cancellationToken);
    }
}
