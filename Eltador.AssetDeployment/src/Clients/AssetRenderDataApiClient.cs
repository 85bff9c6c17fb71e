/*
 * Reads asset render data records from the v1/assets/render-data/ route, overriding the single,
 * range and paged reads so each goes out without authorization.
 */
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.Authentication;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public class AssetRenderDataApiClient : ReadOnlyApiClient<AssetRenderDataResponse, FilterMetadataRequest>, IAssetRenderDataApiClient
{
    public AssetRenderDataApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/assets/render-data/")
    {
        this.UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
    }

    public override async Task<AssetRenderDataResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default)
    {
        // The Guid is formatted D, hyphenated without braces.
        return await Unauthorized.GetAsync<AssetRenderDataResponse>($"{guid:D}", cancellationToken).ConfigureAwait(false);
    }

    public override async Task<ICollection<AssetRenderDataResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default)
    {
        // The Guid list travels as the POST body to filtered/range rather than in the URL.
        return await Unauthorized.PostAsync<ICollection<AssetRenderDataResponse>>(guids, "filtered/range", cancellationToken).ConfigureAwait(false);
    }

    public override async Task<PaginationResult<AssetRenderDataResponse>> PageAsync(FilterMetadataRequest filter, PageOptions pageOptions, CancellationToken cancellationToken = default)
    {
        // Paging sends the filter together with the page options to the paged route.
        return await Unauthorized.GetPagedAsync<FilterMetadataRequest, AssetRenderDataResponse>(filter, pageOptions, "paged", cancellationToken).ConfigureAwait(false);
    }
}
