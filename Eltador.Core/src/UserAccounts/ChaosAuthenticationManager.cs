/*
 * Follows the authentication state of whichever OAuth provider the project settings select,
 * production or sandbox. It listens to both providers and to settings changes, compares the
 * current status with a cached one, and raises events only on a real change. The account id is
 * read from a claim in the access token. Token and license key lookups treat some errors as "not
 * logged in" and return null or an empty array.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.Authentication;
using Eltador.ClickTracking;
using Eltador.UserAccount.Client;

namespace Eltador.UserAccounts
{
    public class ChaosAuthenticationManager : IChaosAuthenticationManager, IAuthenticationManager
    {
        /// <summary>
        /// Used both as the Obsolete message and as the exception text, so both paths point callers
        /// to the same replacement.
        /// </summary>
        private const string AuthenticationError = "Authentication now takes place with ChaosOAuthProvider";

        private readonly ChaosOAuthProviders _authProviders;
        private readonly IProjectSettings _projectSettings;

        private readonly IUserAccountClient _userAccountClient;

        /// <summary>
        /// Last authentication status. Authentication status is cached
        /// here so the auth state is changed for real and not for every property change.
        /// </summary>
        private AuthenticationStatus _lastAuthenticatonStatus;

        /// <summary>
        /// Evaluated on every access, so changing the endpoint setting redirects every later call
        /// and status check to the other provider.
        /// </summary>
        private ChaosOAuthProvider AuthProvider =>
            _projectSettings.WebservicesEndpoint == EltadorSettings.PluginEndpointType.Production
                ? _authProviders.Production
                : _authProviders.Sandbox;

        public ChaosAuthenticationManager(ChaosOAuthProviders authProviders, IProjectSettings projectSettings, IUserAccountClient userAccountClient)
        {
            _authProviders = authProviders;
            _projectSettings = projectSettings;
            _userAccountClient = userAccountClient;

            // Both providers are watched because either can become the active one, and a settings
            // change can switch providers without any provider event.
            _authProviders.Production.AuthenticationChanged += OnAuthenticationChanged;
            _authProviders.Sandbox.AuthenticationChanged += OnAuthenticationChanged;
            _projectSettings.PropertyChanged += OnAuthenticationChanged;

            // Sets the baseline before any event arrives, so the first event is compared with the
            // real starting state.
            _lastAuthenticatonStatus = AuthenticationStatus;
            UpdateAccountId();
        }

        /// <summary>
        /// Runs for every provider event and every settings property change; the cached status
        /// filters out changes that leave login state the same.
        /// </summary>
        private void OnAuthenticationChanged(object sender, EventArgs e)
        {
            AuthenticationStatus currentStatus = AuthenticationStatus;
            if (currentStatus != _lastAuthenticatonStatus)
            {
                // Captured before UpdateAccountId, so a Logout action names the account that was
                // logged out; for example, switching from a logged-in production provider to a
                // logged-out sandbox reports the production account id.
                var lastAccountId = AccountId;

                UpdateAccountId();
                // Cache and AccountId are updated before the events fire, so handlers that read
                // them see the new state.
                _lastAuthenticatonStatus = currentStatus;
                AuthenticationStatusChanged?.Invoke(currentStatus);

                // The throwing arm cannot be reached through AuthenticationStatus, which yields
                // only the two handled values.
                AccountAction?.Invoke(this, currentStatus switch
                {
                    AuthenticationStatus.UNAUTHENTICATED => new AccountUserAction(AccountActionType.Logout, lastAccountId),
                    AuthenticationStatus.AUTHENTICATED => new AccountUserAction(AccountActionType.Login, AccountId),
                    _ => throw new ArgumentOutOfRangeException(nameof(currentStatus)),
                });
            }
        }

        /// <summary>
        /// Sets AccountId to null when the active provider has no access token.
        /// </summary>
        private void UpdateAccountId()
        {
            var accessToken = AuthProvider.AccessTokenInfo?.AccessToken;
            AccountId = accessToken != null
                ? ParseAccountId(accessToken)
                : null;
        }

        public string AccountId { get; private set; }

        /// <summary>
        /// Only checks whether an access token is present; it does not check validity or expiry.
        /// </summary>
        public AuthenticationStatus AuthenticationStatus =>
            AuthProvider.AccessTokenInfo?.AccessToken == null
                ? AuthenticationStatus.UNAUTHENTICATED
                : AuthenticationStatus.AUTHENTICATED;

        public event Action<AuthenticationStatus> AuthenticationStatusChanged;

        public event EventHandler<AccountUserAction> AccountAction;

        /// <summary>
        /// With error set to true, calls fail to compile; the throw covers calls that bypass the
        /// compiler.
        /// </summary>
        [Obsolete(AuthenticationError, true)]
        public Task<AuthenticationStatus> AuthenticateAsync(
            string login,
            string password,
            CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException(AuthenticationError);
        }

        public void ClearAuthenticationToken()
        {
            // Logs out only the currently selected provider; the other keeps its token.
            AuthProvider.Logout();
        }

        /// <summary>
        /// Returns an empty array when there is no token or when InvalidOperationException or
        /// HttpRequestException is thrown, including from the license key request itself. Other
        /// exceptions propagate.
        /// </summary>
        public async Task<string[]> GetAssociatedLicenseKeysAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var tokenInfo = await AuthProvider.GetSafeAccessTokenAsync(cancellationToken);
                if (tokenInfo?.AccessToken != null)
                {
                    return await _userAccountClient.GetAssociatedLicenseKeysAsync(tokenInfo.Value.AccessToken);
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is HttpRequestException)
            {
                // ignore login errors when the user is not logged in.
            }

            return new string[0];
        }

        public async Task<string> GetAuthenticationTokenAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var token = await AuthProvider.GetSafeAccessTokenAsync(cancellationToken).ConfigureAwait(false);

                if (token?.AccessToken != null)
                {
                    return token?.AccessToken;
                }
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is HttpRequestException)
            {
                // ignore login errors when the user is not logged in.
            }

            // Null means no usable token: not logged in, or the swallowed errors above.
            return null;
        }

        /// <summary>
        /// ReadJwtToken only decodes the token and does not validate its signature. The result is
        /// null when the resource_owner_id claim is absent.
        /// </summary>
        private static string ParseAccountId(string token)
        {
            var jwtHandler = new JwtSecurityTokenHandler();
            var jwtToken = jwtHandler.ReadJwtToken(token);

            return jwtToken.Claims.FirstOrDefault(claim => claim.Type == "resource_owner_id")?.Value;
        }
    }
}
