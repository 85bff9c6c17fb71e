/*
 * Client for the account package service. Uploading takes three calls in order: RequestUploadAsync
 * gets an UploadPackageTarget, UploadAsync puts the bytes at the address it names, and
 * FinishUploadAsync records the package under its id. Every other call also goes through
 * Authorized, except the byte upload.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Authentication;
using Eltador.WebServices;
using Eltador.WebServices.Errors;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client
{
    /// <summary>
    /// Calls "account/packages/" with the user's token; the package bytes go to the address the service hands out.
    /// </summary>
    public class AccountWebStandaloneClient : ErrorHandlingAuthorizableApiClient, IAccountWebStandaloneClient
    {
        public AccountWebStandaloneClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
            : base(httpProviders, endpoint, "account/packages/")
        {
        }

        public Task<UploadPackageTarget> RequestUploadAsync()
        {
            // Sends a POST with a null body to "account/packages/upload-target".
            return Authorized.PostAsync<UploadPackageTarget>(null, "upload-target");
        }

        public Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            // The bytes go through Unauthorized rather than Authorized, with progress reported in
            // bytes and the token passed on for cancellation.
            return WebStandaloneUpload.PutAsync(Unauthorized, uploadUrl, content, progress, cancellationToken);
        }

        public Task<PackageDetails> FinishUploadAsync(Guid packageId, AccountUploadPackageData data, CancellationToken cancellationToken)
        {
            // The "D" format gives the id as 32 hex digits with hyphens and no braces, and that
            // string is the whole relative path.
            return Authorized.PostAsync<PackageDetails>(data, $"{packageId:D}", cancellationToken);
        }

        public Task<ICollection<PackageDetails>> GetAllAsync()
        {
            // An empty relative path calls the base path "account/packages/" itself, which returns
            // the full list.
            return Authorized.GetAsync<ICollection<PackageDetails>>(string.Empty);
        }

        public async Task<PackageDetails> GetAsync(Guid packageId)
        {
            try
            {
                // ConfigureAwait(false) lets the rest of the call continue off the caller's
                // context.
                return await Authorized.GetAsync<PackageDetails>($"{packageId:D}").ConfigureAwait(false);
            }
            catch (ApiClientException exception) when (exception.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 means the package does not exist and gives null. Any other API error still
                // throws.
                return null;
            }
        }

        public Task DeleteAsync(Guid packageId)
        {
            // Sends a DELETE with no body and ignores the response.
            return Authorized.DeleteAsync<object>(null, $"{packageId:D}");
        }

        public Task<PackageDetails> ReplaceUploadAsync(ReplaceAccountPackageRequest request, CancellationToken cancellationToken)
        {
            return Authorized.PostAsync<PackageDetails>(request, "replace", cancellationToken);
        }

        /// <summary>
        /// Moves a package uploaded under a licence into the signed-in user's account.
        /// </summary>
        public Task<PackageDetails> MigrateAsync(MigrationRequest request, CancellationToken cancellationToken)
        {
            return Authorized.PostAsync<PackageDetails>(request, "migrate", cancellationToken);
        }
    }
}
