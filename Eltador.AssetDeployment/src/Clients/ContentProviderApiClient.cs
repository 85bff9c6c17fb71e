/*
 * Provides CRUD calls for content providers at v1/content-providers/, but overrides the reads so
 * single, range, key and paged lookups go out without authorization while the inherited write
 * calls stay as the base defines them.
 */
using Eltador.AssetDeployment.Dtos.ContentProviders;
using Eltador.Authentication;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public class ContentProviderApiClient : CrudApiClient<ContentProviderResponse, EnsureContentProviderRequest, FilterContentProviderRequest>, IContentProviderApiClient
{
    public ContentProviderApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/content-providers/")
    {
        this.UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
    }

    public override Task<ContentProviderResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default)
    {
        // The Guid is formatted D, hyphenated without braces.
        return Unauthorized.GetAsync<ContentProviderResponse>($"{guid:D}", cancellationToken);
    }

    public override Task<ICollection<ContentProviderResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default)
    {
        // The Guid list is POSTed as the body to filtered/range rather than placed in the URL.
        return Unauthorized.PostAsync<ICollection<ContentProviderResponse>>(guids, "filtered/range", cancellationToken);
    }

    public override Task<ICollection<Guid>> GetKeysAsync(FilterContentProviderRequest filter, CancellationToken cancellationToken = default)
    {
        // Keys for a filter also come from a POST, to filtered/keys, returning Guids only.
        return Unauthorized.PostAsync<ICollection<Guid>>(filter, "filtered/keys", cancellationToken);
    }

    public override async Task<PaginationResult<ContentProviderResponse>> PageAsync(FilterContentProviderRequest filter, PageOptions pageOptions, CancellationToken cancellationToken = default)
    {
        // Paging sends the filter with the page options to the paged route.
        return await Unauthorized.GetPagedAsync<FilterContentProviderRequest, ContentProviderResponse>(filter, pageOptions, "paged", cancellationToken).ConfigureAwait(false);
    }
}
