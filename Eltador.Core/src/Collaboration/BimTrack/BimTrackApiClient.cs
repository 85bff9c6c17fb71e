/*
 * Reads the hub list and a hub's project list as JSON from a REST API. Both public methods only
 * build a relative path and pass it to GetAsync. GetAsync asks the OAuth provider for the current
 * access token and resolves the path against the base address from OutsideServices.GetAddress. It
 * then sends a GET with a Bearer header through the injected HTTP provider, rejects non-success
 * statuses and deserializes the body into the requested type. The class keeps no state beyond its
 * two dependencies, so a sign-in held by the OAuth provider must exist before any call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Eltador.BimTrack.Integration.DTOs;
using Eltador.Network;
using Newtonsoft.Json;

namespace Eltador.BimTrack.Integration
{
    /// <summary>
    /// Reads hubs and projects from the BIM Track web API, authorized with the user's BIM Track
    /// sign-in.
    /// </summary>
    public class BimTrackApiClient : IBimTrackApiClient
    {
        /// <summary>
        /// The trailing slash matters: resolving a relative path against a base URI without it
        /// replaces the last segment, so "hubs" would lose the "v3" part.
        /// </summary>
        private const string ApiUri = "https://api.bimtrackapp.co/v3/";

        private readonly IHttpProvider _httpProvider;
        private readonly BimTrackOAuthProvider _oAuthProvider;

        public BimTrackApiClient(IHttpProvider httpProvider, BimTrackOAuthProvider oAuthProvider)
        {
            _httpProvider = httpProvider;
            _oAuthProvider = oAuthProvider;
        }

        public Task<IReadOnlyList<BimTrackHub>> GetHubsAsync(CancellationToken cancellationToken = default)
        {
            return GetAsync<IReadOnlyList<BimTrackHub>>("hubs", cancellationToken);
        }

        public Task<IReadOnlyList<BimTrackProject>> GetProjectsAsync(int hubId, CancellationToken cancellationToken = default)
        {
            // For hubId 42 the relative path is "hubs/42/projects", which resolves under the
            // versioned base.
            return GetAsync<IReadOnlyList<BimTrackProject>>($"hubs/{hubId}/projects", cancellationToken);
        }

        /// <summary>
        /// Throws <see cref="InvalidOperationException"/> when nobody is signed in to BIM Track,
        /// and <see cref="HttpRequestException"/> when the API refuses the request.
        /// </summary>
        private async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken)
        {
            OAuthTokenInfo token = await _oAuthProvider.GetSafeAccessTokenAsync(cancellationToken).ConfigureAwait(false)
                ?? throw new InvalidOperationException("Not signed in to BIM Track.");
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(OutsideServices.GetAddress(ApiUri)), path));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            using HttpResponseMessage response = await _httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            // The whole body is read into a string first, then deserialized into T with
            // Newtonsoft's default settings.
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        }
    }
}
