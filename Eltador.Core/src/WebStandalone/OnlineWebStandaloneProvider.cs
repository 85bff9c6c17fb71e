/*
 * Manages web standalone packages stored under license-based user identities and hands every
 * network call to the injected client. An upload is a fixed sequence: reserve a target, send the
 * content to its URL, finish it with the version, project name and identity, then locate its URL
 * and raise PackageUploaded. Listing walks one identity per license held and tags each package
 * with the identity it was found under.
 */
using Eltador.License;
using Eltador.WebStandalone.Client;
using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.WebStandalone
{
    public class OnlineWebStandaloneProvider : IOnlineWebStandaloneProvider
    {
        public event EventHandler<PackageUploadedEventArgs> PackageUploaded;
        private readonly IOnlineWebStandaloneClient _webStandaloneClient;
        private readonly IUserDataProvider _userDataProvider;
        private readonly IEltadorLicense _eltadorLicense;

        public OnlineWebStandaloneProvider(IOnlineWebStandaloneClient webStandaloneClient, IUserDataProvider userDataProvider, IEltadorLicense eltadorLicense)
        {
            _webStandaloneClient = webStandaloneClient;
            _userDataProvider = userDataProvider;
            _eltadorLicense = eltadorLicense;
        }

        public async Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            var uploadTarget = await _webStandaloneClient.RequestUploadAsync();
            // Uploads are tagged with the customer id, while GetAllAsync looks packages up by each
            // license id; both pair it with the same web-export user id.
            var userIdentity = new UserIdentity(_userDataProvider.CustomerId, _userDataProvider.UserIdForWebExport);

            try
            {
                await _webStandaloneClient.UploadAsync(uploadTarget.UploadUrl, data.Content, progress, cancellationToken);

                await _webStandaloneClient.FinishUploadAsync(uploadTarget.Id, data.EltadorVersion, data.ProjectName, userIdentity, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // On cancellation during upload or finish, the reserved package is deleted and the
                // cancellation is rethrown; other exceptions propagate without this cleanup.
                _webStandaloneClient.DeleteAsync(uploadTarget.Id, userIdentity);
                throw;
            }

            var url = await _webStandaloneClient.LocatePackageAsync(uploadTarget.Id);
            var result = new UploadResult(uploadTarget.Id, url);
            // Subscribers are notified only after the package has been finished and located.
            PackageUploaded?.Invoke(this, new PackageUploadedEventArgs(result, userIdentity));
            return result;
        }

        public async Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync()
        {
            var results = new List<UserIdentifiedPackageDetails>();
            // Identities are queried one after another; with no licenses the result is an empty
            // list.
            foreach (var userIdentity in GetUserIdentities())
            {
                var uploadIds = await _webStandaloneClient.GetUploadIdsAsync(userIdentity);
                var details = await _webStandaloneClient.GetDetailsManyAsync(uploadIds);
                results.AddRange(details.Select(package => new UserIdentifiedPackageDetails(package, userIdentity)));
            }

            return results;
        }

        public Task<PackageDetails> GetAsync(Guid packageId)
        {
            return _webStandaloneClient.GetDetailsAsync(packageId);
        }

        public Task DeleteAsync(Guid packageId, UserIdentity userIdentity)
        {
            return _webStandaloneClient.DeleteAsync(packageId, userIdentity);
        }

        private IEnumerable<UserIdentity> GetUserIdentities()
        {
            // Every identity shares the same web-export user id and differs only in the license
            // id.
            return _eltadorLicense.AllLicenses
                .Select(l => l.LicenseId)
                .Select(lid => new UserIdentity(lid, _userDataProvider.UserIdForWebExport));
        }
    }
}
