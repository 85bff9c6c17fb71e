using Eltador.Authentication;
using Eltador.WebServices.Extensions;
using Eltador.WebServices.Options;

namespace Eltador.WebServices;

/// <summary>
/// Reads and writes a collection with the signed-in user's token. Single records go to "{guid}" (POST creates, PUT
/// ensures, PATCH patches, DELETE deletes), ranges to the collection itself. Requests without a key get a new one first.
/// </summary>
public class CrudApiClient<TResponse, TEnsure, TFilter> : ReadOnlyApiClient<TResponse, TFilter>, ICrudApiClient<TResponse, TEnsure, TFilter>
    where TEnsure : IGuid
{
    public CrudApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint, string relativeUri)
        : base(httpProviders, endpoint, relativeUri)
    {
    }

    public virtual Task<TResponse> CreateAsync(TEnsure request, CancellationToken cancellationToken = default)
    {
        request.EnsureGuid();
        return Authorized.PostAsync<TResponse>(request, $"{request.Guid:D}", cancellationToken);
    }

    public virtual Task<ICollection<TResponse>> CreateRangeAsync(IEnumerable<TEnsure> requests, CancellationToken cancellationToken = default)
    {
        return Authorized.PostAsync<ICollection<TResponse>>(WithGuids(requests), null, cancellationToken);
    }

    public virtual Task<TResponse> EnsureAsync(TEnsure request, CancellationToken cancellationToken = default)
    {
        request.EnsureGuid();
        return Authorized.PutAsync<TResponse>(request, $"{request.Guid:D}", cancellationToken);
    }

    public virtual Task<ICollection<TResponse>> EnsureRangeAsync(IEnumerable<TEnsure> requests, CancellationToken cancellationToken = default)
    {
        return Authorized.PutAsync<ICollection<TResponse>>(WithGuids(requests), null, cancellationToken);
    }

    public virtual Task<TResponse> PatchAsync(TEnsure request, CancellationToken cancellationToken = default)
    {
        return Authorized.PatchAsync<TResponse>(request, $"{request.Guid:D}", cancellationToken);
    }

    public virtual Task<ICollection<TResponse>> PatchRangeAsync(IEnumerable<TEnsure> requests, CancellationToken cancellationToken = default)
    {
        return Authorized.PatchAsync<ICollection<TResponse>>(requests.AsCollection(), null, cancellationToken);
    }

    public virtual Task<bool> DeleteAsync(Guid guid, CancellationToken cancellationToken = default)
    {
        return Authorized.DeleteAsync<bool>(null, $"{guid:D}", cancellationToken);
    }

    public virtual Task<int> DeleteRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default)
    {
        return Authorized.DeleteAsync<int>(guids, null, cancellationToken);
    }

    private static ICollection<TEnsure> WithGuids(IEnumerable<TEnsure> requests)
    {
        var collection = requests.AsCollection();
        foreach (var request in collection)
        {
            request.EnsureGuid();
        }

        return collection;
    }
}
