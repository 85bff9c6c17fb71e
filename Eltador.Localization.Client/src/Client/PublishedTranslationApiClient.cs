/*
 * Points the shared translation client at v1/published/translations/, and all of its calls come
 * from TranslationApiClientBase.
 */
using Eltador.Authentication;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public class PublishedTranslationApiClient : TranslationApiClientBase, IPublishedTranslationApiClient
{
    public PublishedTranslationApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/published/translations/") { }
}
