/*
 * Wraps another IHttpProvider so that each request asks for a signed response, and each successful
 * response must carry a signature header that the verifier accepts over the body bytes. Responses
 * with a non-success status are returned unchecked, while a successful one that lacks the header
 * or fails verification raises InvalidDataException.
 */
namespace Eltador.License.Utils
{
    using System;
    using Eltador.License.Dto;
    using Eltador.Network;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class SignatureValidatingHttpProvider : IHttpProvider
    {
        private readonly IClientHttpCrypto verifier;
        private readonly IHttpProvider transport;

        public SignatureValidatingHttpProvider (
            IClientHttpCrypto signatureVerifier,
            IHttpProvider innerTransport)
        {
            verifier = signatureVerifier;
            transport = innerTransport;
        }

        public async Task<HttpResponseMessage> SendAsync (
            HttpRequestMessage request,
            CancellationToken cancellationToken = default (CancellationToken),
            TimeSpan? timeout = null)
        {
            // This adds the header to the caller's request object itself, not to a copy.
            request.Headers.Add(LicenseRequestConstants.EnableResponseSigningHeaderName, LicenseRequestConstants.EnableResponseSigningEnabledValue);
            var responseMessage = await transport.SendAsync(request, cancellationToken).ConfigureAwait(false);

            if (!responseMessage.IsSuccessStatusCode)
                return responseMessage;

            var isLicenseValid = false;
            if (responseMessage.Headers.TryGetValues(LicenseRequestConstants.SignatureHeaderName, out var signatures))
            {
                // SingleOrDefault throws InvalidOperationException if the header holds more than
                // one value.
                var signature = signatures.SingleOrDefault();
                // Buffering lets the body be read here and still be read again by whoever receives
                // the response.
                await responseMessage.Content.LoadIntoBufferAsync().ConfigureAwait(false);
                var contentBytes = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                isLicenseValid = verifier.VerifySignature(
                            contentBytes,
                            signature);
            }

            // A missing signature header leaves the flag false, so it is rejected the same way as
            // a bad signature.
            if (!isLicenseValid)
                throw new InvalidDataException();

            return responseMessage;
        }
    }
}
