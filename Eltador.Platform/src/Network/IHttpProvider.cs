using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Network;

/// <summary>
/// Provides an interface for sending HTTP requests.
/// </summary>
public interface IHttpProvider
{
    /// <inheritdoc cref="HttpClient.SendAsync(HttpRequestMessage,System.Threading.CancellationToken)"/>
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default, TimeSpan? timeout = null);
}
