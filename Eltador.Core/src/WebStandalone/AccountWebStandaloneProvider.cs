/*
 * Uploads project packages to an account-based web standalone service, and passes listing, lookup,
 * deletion and replacement on to the client. An upload runs in three steps: reserve a target with
 * RequestUploadAsync, send the bytes to that target's URL, then finish the upload with account
 * metadata. Only after these steps does PackageUploaded fire. The title's timestamp comes from the
 * injected date-time provider rather than from the system clock.
 */
using Eltador.Time;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.WebStandalone
{
    public class AccountWebStandaloneProvider : IAccountWebStandaloneProvider, IOnlineWebStandaloneProvider
    {
        private readonly IAccountWebStandaloneClient _webStandaloneClient;
        private readonly IDateTimeProvider _dateTimeProvider;

        public AccountWebStandaloneProvider(IAccountWebStandaloneClient webStandaloneClient, IDateTimeProvider dateTimeProvider)
        {
            _webStandaloneClient = webStandaloneClient;
            _dateTimeProvider = dateTimeProvider;
        }

        public event EventHandler<PackageUploadedEventArgs> PackageUploaded;

        public async Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            var uploadTarget = await _webStandaloneClient.RequestUploadAsync();

            var accountData = new AccountUploadPackageData
            {
                ProjectName = data.ProjectName,
                EltadorVersion = data.EltadorVersion,
                Title = $"{data.ProjectName} {_dateTimeProvider.UtcNow.ToLocalTime():g}",
            };

            var details = await UploadAsync(uploadTarget, data.Content, accountData, progress, cancellationToken);
            // ViewLink must be an absolute URI string. A relative or malformed value makes the Uri
            // constructor throw after the package has already been finished on the service.
            var result = new UploadResult(details.Id, new Uri(details.ViewLink));
            // This is reached only once the finish step has returned. A cancelled or failed upload
            // leaves by an exception before this line, so no event is raised.
            PackageUploaded?.Invoke(this, new PackageUploadedEventArgs(result, null));

            return result;
        }

        public async Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync()
        {
            // Each listed package is wrapped with a null identity.
            return (await _webStandaloneClient.GetAllAsync())
                .Select(package => new UserIdentifiedPackageDetails(package, null))
                .ToList();
        }

        public Task<PackageDetails> GetAsync(Guid packageId)
        {
            return _webStandaloneClient.GetAsync(packageId);
        }

        public Task DeleteAsync(Guid packageId, UserIdentity userIdentity)
        {
            return _webStandaloneClient.DeleteAsync(packageId);
        }

        public Task<PackageDetails> ReplaceAsync(Guid sourceId, Guid targetId)
        {
            var details = new ReplaceAccountPackageRequest
            {
                SourceGuid = sourceId,
                TargetGuid = targetId,
            };

            // CancellationToken.None is passed, so a replacement cannot be cancelled through this
            // provider.
            return _webStandaloneClient.ReplaceUploadAsync(details, CancellationToken.None);
        }

        private async Task<PackageDetails> UploadAsync(
            UploadPackageTarget uploadTarget,
            byte[] content,
            AccountUploadPackageData accountData,
            IProgress<ByteCountProgress> progress,
            CancellationToken cancellationToken)
        {
            // Cancellation in either the byte upload or the finish step triggers a delete request
            // for the reserved target id, and the exception is rethrown unchanged. Any other
            // exception propagates with no delete request.
            try
            {
                await _webStandaloneClient.UploadAsync(uploadTarget.UploadUrl, content, progress, cancellationToken);
                return await _webStandaloneClient.FinishUploadAsync(uploadTarget.Id, accountData, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                _webStandaloneClient.DeleteAsync(uploadTarget.Id);
                throw;
            }
        }
    }
}
