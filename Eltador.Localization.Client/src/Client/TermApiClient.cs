/*
 * Binds the generic CRUD client to terms, with TermResponse results, EnsureTermRequest inputs and
 * FilterTermRequest filters, under v1/schema/terms/ and with the shared localization options.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto.Terms;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public class TermApiClient : CrudApiClient<TermResponse, EnsureTermRequest, FilterTermRequest>, ITermApiClient
{
    public TermApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
            : base(httpProviders, endpoint, "v1/schema/terms/") =>
        UseOptions(LocalizationWebServiceOptions.ApiClientOptions);
}
