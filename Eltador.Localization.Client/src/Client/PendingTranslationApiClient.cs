/*
 * Points the shared translation client at v1/translations/, and all of its calls come from
 * TranslationApiClientBase.
 */
using Eltador.Authentication;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public class PendingTranslationApiClient : TranslationApiClientBase, IPendingTranslationApiClient
{
    public PendingTranslationApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/translations/") { }
}
