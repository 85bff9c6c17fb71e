/*
 * Binds the generic CRUD client to term groups, with TermGroupResponse results,
 * EnsureTermGroupRequest inputs and FilterTermGroupRequest filters, under v1/schema/groups/ and
 * with the shared localization client options.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto.Groups;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public class GroupApiClient : CrudApiClient<TermGroupResponse, EnsureTermGroupRequest, FilterTermGroupRequest>, IGroupApiClient
{
    public GroupApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/schema/groups/") =>
        UseOptions(LocalizationWebServiceOptions.ApiClientOptions);
}
