/*
 * Works with texts under v1/texts/ through the shared text client and adds a publish call.
 */
using Eltador.Authentication;
using Eltador.Localization.Dto.Texts;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public class PendingTextApiClient : TextApiClientBase, IPendingTextApiClient
{
    public PendingTextApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
        : base(httpProviders, endpoint, "v1/texts/") { }

    /// <summary>
    /// Wraps the filter in a PublishTextRequest and posts it to the publish sub-path in a single
    /// request. The reply is read as a collection of TextResponse.
    /// </summary>
    public async Task<ICollection<TextResponse>> PublishAsync(FilterTextRequest filter, CancellationToken cancellationToken = default)
    {
        PublishTextRequest request = new()
        {
            Filter = filter
        };
        return await Authorized.PostAsync<ICollection<TextResponse>>(request, "publish", cancellationToken).ConfigureAwait(false);
    }
}

public interface IPendingTextApiClient : ITextApiClient
{
    Task<ICollection<TextResponse>> PublishAsync(FilterTextRequest filter, CancellationToken cancellationToken = default);
}
