/*
 * Combines the online provider and the account provider behind one interface, choosing between
 * them by the authentication status at the moment of each call. Uploads, lookups and deletes go to
 * the account provider while the user is authenticated and to the online provider otherwise.
 * Listing always includes online packages and adds account packages when logged in. Upload events
 * from both providers are re-raised with this instance as sender until Dispose detaches the
 * handlers.
 */
using Eltador.Account.Authentication;
using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.WebStandalone
{
    public sealed class WebStandaloneProvider : IWebStandaloneProvider
    {
        public event EventHandler<PackageUploadedEventArgs> PackageUploaded;
        private readonly IOnlineWebStandaloneProvider _onlineWebStandaloneProvider;
        private readonly IAccountWebStandaloneProvider _accountWebStandaloneProvider;
        private readonly IAuthenticationManager _authenticationManager;

        public WebStandaloneProvider(
            OnlineWebStandaloneProvider onlineWebStandaloneProvider,
            AccountWebStandaloneProvider accountWebStandaloneProvider,
            IAuthenticationManager authenticationManager)
        {
            _onlineWebStandaloneProvider = onlineWebStandaloneProvider;
            _accountWebStandaloneProvider = accountWebStandaloneProvider;
            _authenticationManager = authenticationManager;
            // Both inner providers are subscribed, so an upload through either one reaches this
            // class's subscribers.
            _onlineWebStandaloneProvider.PackageUploaded += OnPackageUploaded;
            _accountWebStandaloneProvider.PackageUploaded += OnPackageUploaded;
        }

        public Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken)
        {
            return CurrentProvider.UploadAsync(data, progress, cancellationToken);
        }

        public async Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync()
        {
            var onlineStandalones = await _onlineWebStandaloneProvider.GetAllAsync();

            // The online list is fetched even when logged in; account packages are appended after
            // it.
            if (IsLoggedIn())
            {
                var accountStandalones = await _accountWebStandaloneProvider.GetAllAsync();
                onlineStandalones = onlineStandalones.Concat(accountStandalones).ToList();
            }

            return onlineStandalones;
        }

        public Task<PackageDetails> GetAsync(Guid packageId)
        {
            return CurrentProvider.GetAsync(packageId);
        }

        public Task DeleteAsync(Guid packageId, UserIdentity userIdentity)
        {
            // The route follows the current login state, not the provider that originally stored
            // the package.
            return CurrentProvider.DeleteAsync(packageId, userIdentity);
        }

        public Task<PackageDetails> ReplaceAsync(Guid sourceId, Guid targetId)
        {
            if (IsLoggedIn())
            {
                return _accountWebStandaloneProvider.ReplaceAsync(sourceId, targetId);
            }

            // Replacing requires authentication; without it the call throws instead of falling
            // back to the online provider.
            throw new NotSupportedException("Standalones can only be replaced when the user is logged into an Eltador account.");
        }

        /// <summary>
        /// This is re-evaluated on every access, so logging in or out between calls switches the
        /// target provider.
        /// </summary>
        private IOnlineWebStandaloneProvider CurrentProvider => IsLoggedIn() ? _accountWebStandaloneProvider : _onlineWebStandaloneProvider;

        private void OnPackageUploaded(object sender, PackageUploadedEventArgs args) => PackageUploaded?.Invoke(this, args);

        private bool IsLoggedIn()
        {
            return _authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED;
        }

        public void Dispose()
        {
            _onlineWebStandaloneProvider.PackageUploaded -= OnPackageUploaded;
            _accountWebStandaloneProvider.PackageUploaded -= OnPackageUploaded;
        }
    }
}
