/*
 * Binds the generic CRUD client to the tag request and response types and the v1/tags/ route, then
 * applies the asset-deployment API client options.
 */
using Eltador.AssetDeployment.Dtos.Tags;
using Eltador.Authentication;
using Eltador.WebServices;
using Eltador.WebServices.Http;

namespace Eltador.AssetDeployment.Clients;

public class TagApiClient
    : CrudApiClient<TagResponse, EnsureTagRequest, FilterTagRequest>, ITagApiClient
{
    public TagApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/tags/")
    {
        UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
    }
}
