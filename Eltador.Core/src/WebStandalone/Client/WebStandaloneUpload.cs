using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebServices;

namespace Eltador.WebStandalone.Client
{
    /// <summary>
    /// Puts a package to the upload address the service handed out; the address carries its own access, so no token is
    /// sent, and no timeout but the token's cuts a large package off.
    /// </summary>
    internal static class WebStandaloneUpload
    {
        public static async Task PutAsync(ApiClient client, string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            using var response = await client.PutAsync(new ByteCountProgressContent(content, progress, "application/gzip"), new Uri(uploadUrl, UriKind.Absolute), cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
    }
}
