using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Network;

/// <summary>
/// Sends HTTP requests through the proxy that an <see cref="IWebProxyProvider"/> gives. The client is built on the
/// first request and built again after the provider reports a proxy change.
/// </summary>
public class HttpProvider : IHttpProvider
{
    /// <summary>
    /// Used when the caller gives no timeout; the same as HttpClient's own default.
    /// </summary>
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(100);

    private readonly IWebProxyProvider _webProxyProvider;
    private readonly Lock _clientLock = new();
    private HttpClient _client;

    public HttpProvider(IWebProxyProvider webProxyProvider)
    {
        _webProxyProvider = webProxyProvider;
        _webProxyProvider.ProxyChanged += OnProxyChanged;
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default, TimeSpan? timeout = null)
    {
        using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeoutSource.CancelAfter(timeout ?? DefaultTimeout);
        return await GetClient().SendAsync(request, timeoutSource.Token).ConfigureAwait(false);
    }

    private HttpClient GetClient()
    {
        lock (_clientLock)
        {
            if (_client == null)
            {
                var proxy = _webProxyProvider.GetProxy();
                var handler = new HttpClientHandler
                {
                    Proxy = proxy,
                    UseProxy = proxy != null,
                };
                // The timeout is applied per request in SendAsync.
                _client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
            }

            return _client;
        }
    }

    private void OnProxyChanged(object sender, EventArgs e)
    {
        lock (_clientLock)
        {
            // The old client is not disposed: requests that are still running on it finish there.
            _client = null;
        }
    }
}
