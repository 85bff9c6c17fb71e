/*
 * Exposes package operations over HTTP, with routes taken from StringTable entries and some
 * formatted with a Guid. Calls that need no credentials go through the base class's Unauthorized
 * client, and the rest go through Authorized cast to AuthorizedHttpClient. Uploads send raw bytes
 * to an absolute URL with progress reporting. ProjectRequest is the body posted when asking for an
 * upload URI.
 */
namespace LicenseClient
{
    using Eltador.WebStandalone;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    public class PackageClient : ApiClientBase, IPackageService
    {
        public PackageClient(HttpClients httpClients, ClientSettings settings)
            : base(httpClients, settings, "")
        {
            // Intentionally left empty.
        }
        public Task<UploadPackageTarget> GetUploadTarget() =>
            base.Unauthorized.GetAsync<UploadPackageTarget>(StringTable.GetString(68), default(CancellationToken), default(TimeSpan?), default(RequestOptions));

        public async Task UploadPackage(string uploadUrl, byte[] package, IProgress<CopyProgress> progress, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The byte array is wrapped in ChunkedProgressContent so the progress reporter
            // receives updates while the body is sent.
            HttpContent content = new ChunkedProgressContent(package, progress) { Headers = { ContentType = new MediaTypeHeaderValue(StringTable.GetString(5513)) } };
            // The upload runs with an infinite timeout, so only the cancellation token can stop a
            // slow transfer. The URL must be absolute, or the Uri constructor throws before any
            // request is made.
            using (HttpResponseMessage response = await base.Unauthorized.PutAsync(content, new Uri(uploadUrl, UriKind.Absolute), cancellationToken, new TimeSpan?(Timeout.InfiniteTimeSpan), default(RequestOptions)).ConfigureAwait(false))
            {
                // A non-success status throws HttpRequestException, so callers never see a failed
                // upload complete normally.
                response.EnsureSuccessStatusCode();
            }
        }

        public async Task<Uri> GetPackageUploadUri(ProjectRequest request, CancellationToken cancellationToken)
        {
            var responseMessage = await ((AuthorizedHttpClient)base.Authorized).PostAsync(request, StringTable.GetString(5544), cancellationToken, default(TimeSpan?), default(RequestOptions)).ConfigureAwait(false);
            responseMessage.EnsureSuccessStatusCode();
            // The result comes from the response's Location header rather than its body, so it is
            // null if the server sends no Location.
            return responseMessage.Headers.Location;
        }

        public Task<PackageDetails> GetPackageDetailsFromSource(Guid projectGuid, ProjectSettings projectSettings, CancellationToken cancellationToken = default(CancellationToken)) =>
            ((AuthorizedHttpClient)base.Authorized).PostAsync<PackageDetails>(projectSettings, string.Format(StringTable.GetString(141), projectGuid), cancellationToken, default(TimeSpan?), default(RequestOptions));

        /// <summary>
        /// Details are fetched with a PUT that carries the mapping as its body.
        /// </summary>
        public Task<PackageDetails> GetPackageDetails(GuidMapping request, CancellationToken cancellationToken = default(CancellationToken)) =>
            ((AuthorizedHttpClient)base.Authorized).PutAsync<PackageDetails>(request, StringTable.GetString(220), cancellationToken, default(TimeSpan?), default(RequestOptions));

        public Task<PackageDetails> GetPackageDetailsById(Guid packageId) =>
            ((AuthorizedHttpClient)base.Authorized).GetAsync<PackageDetails>(string.Format(StringTable.GetString(281), packageId), default(CancellationToken), default(TimeSpan?), default(RequestOptions));

        public Task<ICollection<PackageDetails>> GetAllPackages() =>
            ((AuthorizedHttpClient)base.Authorized).GetAsync<ICollection<PackageDetails>>(StringTable.GetString(332), default(CancellationToken), default(TimeSpan?), default(RequestOptions));

        /// <summary>
        /// Uses the same route format as GetPackageDetailsById. Only the HTTP verb decides whether
        /// the package is read or deleted.
        /// </summary>
        public Task DeletePackage(Guid packageId) =>
            ((AuthorizedHttpClient)base.Authorized).DeleteAsync(string.Format(StringTable.GetString(281), packageId), default(CancellationToken), default(TimeSpan?), default(RequestOptions));
    }

    public class ProjectRequest
    {
        private Guid projectGuid;
        private String userId;
        public Guid ProjectGuid { get { return projectGuid; } set { projectGuid = value; } }
        public String UserId { get { return userId; } set { userId = value; } }
    }
}
