/*
 * Client for the package service when no user token is used; the owner is identified in each query
 * string instead. Uploading follows the same order as the account client: request a target, put
 * the bytes, then FinishUploadAsync associates the package with the owner. Listing takes two
 * steps: GetUploadIdsAsync returns the owner's ids, and GetDetailsManyAsync turns them into
 * details.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Network;
using Eltador.WebServices;
using Eltador.WebServices.Errors;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client
{
    /// <summary>
    /// Calls "packages/" without a token; the owner travels as licenseId and userId in the query.
    /// </summary>
    public class OnlineWebStandaloneClient : ErrorHandlingApiClient, IOnlineWebStandaloneClient
    {
        public OnlineWebStandaloneClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
            : base(httpProvider, endpoint, "packages/")
        {
        }

        public Task<UploadPackageTarget> RequestUploadAsync()
        {
            return PostAsync<UploadPackageTarget>(null, "upload-target");
        }

        public Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            return WebStandaloneUpload.PutAsync(this, uploadUrl, content, progress, cancellationToken);
        }

        public Task FinishUploadAsync(Guid packageId, string eltadorVersion, string projectName, UserIdentity owner, CancellationToken cancellationToken)
        {
            // Nulls become empty values, and every value is escaped. For example, LicenseId "L 1"
            // with a null UserId gives "licenseId=L%201&userId=" before the project name and
            // version are appended.
            var query = $"{OwnerQuery(owner)}&projectName={Uri.EscapeDataString(projectName ?? string.Empty)}&version={Uri.EscapeDataString(eltadorVersion ?? string.Empty)}";
            return PostAsync<object>(null, $"associations/{packageId:D}?{query}", cancellationToken);
        }

        public Task<Uri> LocatePackageAsync(Guid packageId)
        {
            return GetAsync<Uri>($"{packageId:D}/location");
        }

        public Task<ICollection<Guid>> GetUploadIdsAsync(UserIdentity owner)
        {
            return GetAsync<ICollection<Guid>>("associations?" + OwnerQuery(owner));
        }

        public Task<ICollection<PackageDetails>> GetDetailsManyAsync(IEnumerable<Guid> packageIds)
        {
            // The ids go in the POST body, so a long list never has to fit into the URL.
            return PostAsync<ICollection<PackageDetails>>(packageIds, "list/metadata");
        }

        public async Task<PackageDetails> GetDetailsAsync(Guid packageId)
        {
            try
            {
                return await GetAsync<PackageDetails>($"{packageId:D}/metadata").ConfigureAwait(false);
            }
            catch (ApiClientException exception) when (exception.StatusCode == HttpStatusCode.NotFound)
            {
                // A missing package gives null instead of an exception. Other status codes still
                // throw.
                return null;
            }
        }

        public Task DeleteAsync(Guid packageId, UserIdentity owner)
        {
            // Removes only this owner's association with the package, which is addressed the same
            // way as in FinishUploadAsync.
            return DeleteAsync<object>(null, $"associations/{packageId:D}?{OwnerQuery(owner)}");
        }

        private static string OwnerQuery(UserIdentity owner)
        {
            // The owner must not be null. A null LicenseId or UserId is sent as an empty
            // parameter.
            return $"licenseId={Uri.EscapeDataString(owner.LicenseId ?? string.Empty)}&userId={Uri.EscapeDataString(owner.UserId ?? string.Empty)}";
        }
    }
}
