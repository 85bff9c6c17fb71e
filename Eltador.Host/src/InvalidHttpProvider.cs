/*
 * Fills the IHttpProvider slot of the standalone container with a provider whose every send throws
 * NotSupportedException.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Network;

namespace Eltador.Host{

public class InvalidHttpProvider : IHttpProvider
{
    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = new CancellationToken(), TimeSpan? timeout = null)
    {
        throw new NotSupportedException();
    }
}

}
