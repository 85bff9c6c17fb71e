/*
 * Points the shared text client at v1/published/texts/, and its calls come from TextApiClientBase
 * and that class's base.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto.Texts;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public class PublishedTextApiClient : TextApiClientBase, IPublishedTextApiClient
{
    public PublishedTextApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/published/texts/") { }
}
