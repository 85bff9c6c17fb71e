/*
 * Wraps the package service's HTTP endpoints on top of the ServiceClientBase helpers. Service
 * calls use relative paths, while the package bytes go in a raw PUT to an absolute URL.
 * Association calls identify the owner with a licenseId/userId query that BuildLicenseQuery builds
 * from a PackageState.
 */
using Eltador.WebStandalone;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
    public class PackageApiClient :
        ServiceClientBase,
        IPackageService2
    {
        public PackageApiClient(HttpTransport transport, ClientSettings settings)
            : base(transport, settings, "")
        {
        }

        public Task<UploadPackageTarget> GetUploadTarget()
        {
            return PostAsync<UploadPackageTarget>(null,
                "packages/upload-target");
        }

        public async Task UploadPackage(string url,
            byte[] packageBytes,
            IProgress<CopyProgress> progress,
            CancellationToken cancellation)
        {
            var content = new ChunkedProgressContent(packageBytes, progress);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/gzip");
            // The absolute Uri sends the bytes to the given URL unchanged, and the infinite
            // timeout leaves stopping a long upload to the cancellation token.
            using (var response = await PutAsync(content,
                    new Uri(url, UriKind.Absolute),
                    cancellation,
                    System.Threading.Timeout.InfiniteTimeSpan).ConfigureAwait(false))
            {
                // A non-success status throws HttpRequestException, so the task only completes
                // normally once the server has accepted the bytes.
                response.EnsureSuccessStatusCode();
            }
        }

        public async Task CreatePackage(Guid packageId,
            string projectName,
            string eltadorVersion,
            PackageState license,
            CancellationToken cancellation)
        {
            var escapedProjectName = Uri.EscapeDataString(projectName);
            // A null version becomes an empty string, so the query still ends in version=; a name
            // like "My App" is sent as My%20App.
            var escapedVersion = Uri.EscapeDataString(eltadorVersion ?? string.Empty);
            var licenseQuery = BuildLicenseQuery(license);
            // The license query comes first, then platform and version, for example
            // packages/associations/{id}?licenseId=L&userId=U&platform=My%20App&version=.
            var path = $"packages/associations/{packageId}?{licenseQuery}&platform={escapedProjectName}&version={escapedVersion}";
            using (var response = await PostAsync(null,
                path,
                cancellation).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        public async Task SetPackageState(Guid packageId,
            PackageState license)
        {
            // Posts to the same association path as CreatePackage, but with only the license query
            // and without a cancellation token.
            using (var response = await PostAsync(null,
                $"packages/associations/{packageId}?{BuildLicenseQuery(license)}").ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }

        public Task<Uri> GetPackageDownloadUri(Guid packageId)
        {
            return GetAsync<Uri>($"packages/{packageId}/download");
        }

        public Task<PackageDetails> GetPackageDetails(Guid packageId)
        {
            return GetAsync<PackageDetails>($"packages/{packageId}/metadata");
        }

        public Task<ICollection<PackageDetails>> GetPackagesDetails(IEnumerable<Guid> packageIds)
        {
            // The ids travel in the request body, so a long list does not lengthen the URL.
            return PostAsync<ICollection<PackageDetails>>(packageIds, "packages/list/metadata");
        }

        public Task<ICollection<Guid>> ListPackageIds(PackageState license)
        {
            return GetAsync<ICollection<Guid>>("packages/associations?" + BuildLicenseQuery(license));
        }

        private static string BuildLicenseQuery(PackageState license)
        {
            // The two ids are encoded differently: WebUtility.UrlEncode turns a space into +,
            // while Uri.EscapeDataString turns it into %20.
            return "licenseId=" + WebUtility.UrlEncode(license.LicenseId) + "&userId=" + Uri.EscapeDataString(license.UserId);
        }
    }
}
