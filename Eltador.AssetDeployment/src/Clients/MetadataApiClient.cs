using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.Authentication;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

/// <summary>
/// The metadata records behind <see cref="AssetApiClient"/>, under "v1/assets/"; a query ("query") also counts the hits
/// per category and tag.
/// </summary>
public class MetadataApiClient : CrudApiClient<MetadataResponse, EnsureMetadataRequest, FilterMetadataRequest>, IMetadataApiClient
{
    public MetadataApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/assets/")
    {
        UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
    }

    public Task<QueryMetadataResponse> QueryAsync(QueryMetadataRequest filter, CancellationToken cancellationToken = default)
    {
        return Authorized.PostAsync<QueryMetadataResponse>(filter, "query", cancellationToken);
    }
}
