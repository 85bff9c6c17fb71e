/*
 * Backs an account settings screen with sign-in state, the user's name and email, the license list
 * and promo code redemption. The OAuth provider is picked anew on every access from the project's
 * webservices endpoint, so switching endpoint switches which token the login properties read. The
 * constructor starts the user detail and license loads without awaiting them. It subscribes
 * through weak event managers to license selection, both providers' authentication changes and
 * endpoint changes. Each handler posts its work onto the dispatcher captured at construction.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IAccessCodeApiClient = Eltador.AssetDeployment.Clients.IAccessCodeClient;
using Eltador.Execution;
using Eltador.Localization;
using Eltador.License;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.Network;
using Eltador.PromoCodes;
using Eltador.UserAccounts;
using static Eltador.Localization.Licensing;
using static Eltador.Localization.Miscellaneous;

namespace Eltador.Gui.Settings.Account;

public class AccountSettingsViewModel : ObservableObject
{
    private readonly IAccessCodeClient _materialAccessCodeClient;
    private readonly IAccessCodeApiClient _assetAccessCodeApiClient;
    private readonly IPromoCodeStorage _promoCodeStorage;
    private readonly IEltadorLicense _license;
    private readonly ChaosOAuthProviders _chaosOAuthProviders;
    private readonly IProjectSettings _projectSettings;
    private readonly LicenseKeyStorageWrapper _licenseKeyStorageWrapper;
    private readonly LicenseInformationProvider _licenseInformationProvider;
    private readonly ILogger _logger;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    /// <summary>
    /// Not cached: any endpoint value other than Production resolves to the Sandbox provider.
    /// </summary>
    private ChaosOAuthProvider OAuthProvider => _projectSettings.WebservicesEndpoint == EltadorSettings.PluginEndpointType.Production ? _chaosOAuthProviders.Production : _chaosOAuthProviders.Sandbox;

    private string _loggedInUser;
    public string LoggedInUser
    {
        get => _loggedInUser;
        private set => SetProperty(ref _loggedInUser, value);
    }

    private string _loggedInEmailAddress;
    public string LoggedInEmailAddress
    {
        get => _loggedInEmailAddress;
        private set => SetProperty(ref _loggedInEmailAddress, value);
    }

    private bool _isAuthenticating;
    public bool IsAuthenticating
    {
        get => _isAuthenticating;
        private set => SetProperty(ref _isAuthenticating, value);
    }

    /// <summary>
    /// False when the provider has no token info; otherwise the token's own Validate decides.
    /// </summary>
    public bool IsUserLoggedIn => OAuthProvider.AccessTokenInfo?.Validate() ?? false;

    /// <summary>
    /// A null token info makes the lifted comparison false; change notification for this value is
    /// raised in OnAuthenticationChanged.
    /// </summary>
    public bool HasTokenExpired => OAuthProvider.AccessTokenInfo?.ExpiresAt <= DateTimeOffset.Now;

    private string _promoCodeError;
    public string PromoCodeError
    {
        get => _promoCodeError;
        private set
        {
            // HasPromoCodeError is derived, so it is re-announced only when SetProperty reports
            // that the backing value actually changed.
            if (SetProperty(ref _promoCodeError, value))
                RaisePropertyChanged(nameof(HasPromoCodeError));
        }
    }
    public bool HasPromoCodeError => !string.IsNullOrEmpty(PromoCodeError);

    public EltadorSettings.ICurrentSingleSetting<bool> SendPersonalizedUsageData { get; }

    /// <summary>
    /// Computed once in the constructor as the Base64 text of the fingerprint bytes.
    /// </summary>
    public string MachineFingerprint { get; }

    /// <summary>
    /// Non-null only when the selected license is Trial or Offline; see UpdateClientLicense.
    /// </summary>
    private LicenseViewModel _clientLicense;
    public LicenseViewModel ClientLicense
    {
        get => _clientLicense;
        private set => SetProperty(ref _clientLicense, value);
    }

    private LicenseViewModel[] _licenses;
    public LicenseViewModel[] Licenses
    {
        get => _licenses;
        private set => SetProperty(ref _licenses, value);
    }

    private bool _isLoadingLicenses;
    public bool IsLoadingLicenses
    {
        get => _isLoadingLicenses;
        private set => SetProperty(ref _isLoadingLicenses, value);
    }

    public AccountSettingsViewModel(
        IAccessCodeClient materialAccessCodeClient,
        IAccessCodeApiClient assetAccessCodeApiClient,
        IPromoCodeStorage promoCodeStorage,
        IEltadorLicense license,
        ChaosOAuthProviders chaosOAuthProviders,
        IProjectSettings projectSettings,
        EltadorSettings.ISettingsDataProvider settingsDataProvider,
        IFingerprintProvider fingerprintProvider,
        LicenseKeyStorageWrapper licenseKeyStorageWrapper,
        LicenseInformationProvider licenseInformationProvider,
        ILogger logger)
    {
        _materialAccessCodeClient = materialAccessCodeClient;
        _assetAccessCodeApiClient = assetAccessCodeApiClient;
        _promoCodeStorage = promoCodeStorage;
        _license = license;
        _chaosOAuthProviders = chaosOAuthProviders;
        _projectSettings = projectSettings;
        _licenseKeyStorageWrapper = licenseKeyStorageWrapper;
        _licenseInformationProvider = licenseInformationProvider;
        _logger = logger;

        // Captures the dispatcher of the constructing thread; event handlers queue onto it so
        // bound properties change there.
        _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        SendPersonalizedUsageData = EltadorSettings.SettingsPropertyCreator.CreateProperty<EltadorSettings.Setting.SendPersonalizedUsageData, bool>(settingsDataProvider.CurrentSettingsData);
        // Not awaited; IsAuthenticating stays true until this lookup finishes.
        UpdateUserDetailsAsync();

        MachineFingerprint = Convert.ToBase64String(fingerprintProvider.GetFingerprint());

        // Not awaited; IsLoadingLicenses shows progress.
        UpdateLicensesAsync();

        // Weak subscriptions let this view model be collected even though the license object
        // outlives it.
        WeakEventManager<IEltadorLicense, EventArgs>.AddHandler(_license, nameof(IEltadorLicense.SelectedLicenseChanged), OnSelectedLicenseChanged);

        // Both providers are watched because the active one can change with the endpoint setting.
        WeakEventManager<OAuthProvider, EventArgs>.AddHandler(chaosOAuthProviders.Production, "AuthenticationChanged", OnAuthenticationChanged);
        WeakEventManager<OAuthProvider, EventArgs>.AddHandler(chaosOAuthProviders.Sandbox, "AuthenticationChanged", OnAuthenticationChanged);
        // Endpoint changes share the authentication handler, which tells them apart by sender.
        PropertyChangedEventManager.AddHandler(projectSettings, OnAuthenticationChanged, nameof(projectSettings.WebservicesEndpoint));

        // Runs synchronously and requires _license.SelectedLicense and its LicenseData to be
        // present.
        UpdateClientLicense();
    }

    /// <summary>
    /// Re-announces the login properties and reloads licenses in every case; user details are
    /// refetched only for an endpoint switch, when the other provider's identity applies.
    /// </summary>
    private void OnAuthenticationChanged(object sender, EventArgs e)
    {
        _dispatcher.InvokeAsync(() =>
        {
            RaisePropertyChanged(nameof(IsUserLoggedIn));
            RaisePropertyChanged(nameof(HasTokenExpired));
            if (sender == _projectSettings)
                UpdateUserDetailsAsync();

            UpdateLicensesAsync();
        });
    }

    /// <summary>
    /// Refreshes the client license first, then reloads the list whose entries are built from
    /// _license.
    /// </summary>
    private void OnSelectedLicenseChanged(object sender, EventArgs e)
    {
        _dispatcher.InvokeAsync(() =>
        {
            UpdateClientLicense();
            UpdateLicensesAsync();
        });
    }

    /// <summary>
    /// Example: a Trial selection yields a view model with no title and no highlight; any other
    /// type yields null.
    /// </summary>
    private void UpdateClientLicense()
    {
        var type = _license.SelectedLicense.LicenseData.Type;
        var clientLicenseViewModel = type == License.Dto.LicenseType.Trial || type == License.Dto.LicenseType.Offline
            ? new LicenseViewModel(_license, _license.SelectedLicense, null, false) : null;
        ClientLicense = clientLicenseViewModel;
    }

    /// <summary>
    /// Reads the stored keys with their storage locations, fetches each key's license info in
    /// parallel, then builds titled view models; IsLoadingLicenses is reset in finally even if a
    /// fetch throws, and the exception surfaces in the returned task.
    /// </summary>
    public async Task UpdateLicensesAsync()
    {
        IsLoadingLicenses = true;
        try
        {
            // Each item pairs a license key (Item1) with its storage location (Item2).
            var licenseKeysWithLocations = await _licenseKeyStorageWrapper.GetExtendedLicenseListAsync(_license.AllLicenses);
            // Task.WhenAll runs the lookups concurrently and returns results in input order.
            var licenses = await Task.WhenAll(licenseKeysWithLocations.Select(async licenseKey =>
            {
                var licenseInfo = await _licenseInformationProvider.GetLicenseAsync(licenseKey.Item1);
                return new LicenseInfo
                {
                    LicenseKey = licenseKey.Item1,
                    LicenseId = licenseInfo.LicenseId,
                    LicenseData = licenseInfo.LicenseData,
                    LicenseStatus = licenseInfo.LicenseStatus,
                    LicenseKeyStorageLocation = licenseKey.Item2
                };
            }));

            // Titles are numbered from 1 within each license type in input order, e.g. two Offline
            // and one Trial give "Offline 1", "Offline 2", "Trial 1" (type text from the
            // converter).
            var viewModels = licenses.GroupBy(l => l.LicenseData.Type)
                .SelectMany(g => g.Select((license, groupIndex) =>
                {
                    string title = $"{LicenseTypeDisplayStringConverter.Convert(license.LicenseData.Type)} {groupIndex + 1}";
                    // True when some license sits at a higher storage location, so only licenses
                    // at the highest location go unhighlighted; locations 0, 0, 1 highlight the
                    // two at 0.
                    bool highlightLicenseKeySource = licenses.Any(l => l.LicenseKeyStorageLocation > license.LicenseKeyStorageLocation);
                    return new LicenseViewModel(_license, license, title, highlightLicenseKeySource);
                }))
                .OrderBy(lvm => lvm.LicenseInfo.LicenseKeyStorageLocation)
                .ToArray();

            Licenses = viewModels;
        }
        finally
        {
            IsLoadingLicenses = false;
        }
    }

    /// <summary>
    /// Signs in, then runs the license update and the user detail fetch concurrently; failures are
    /// logged and rethrown, and IsAuthenticating is cleared in finally.
    /// </summary>
    public async Task LoginAsync(CancellationToken cancellationToken = default)
    {
        IsAuthenticating = true;
        try
        {
            var tokenInfo = await OAuthProvider.LoginAsync(cancellationToken);
            // WaitAsync only stops waiting on cancellation; the license update itself carries no
            // token.
            var licenseUpdateTask = _license.UpdateAsync().WaitAsync(cancellationToken);
            // The user detail overload catches its own errors, so only login, license update or
            // cancellation faults reach the catch below.
            await Task.WhenAll(UpdateUserDetailsAsync(tokenInfo, cancellationToken), licenseUpdateTask);
        }
        catch (Exception e)
        {
            _logger.LogException(e, "Chaos SSO login error");
            throw;
        }
        finally
        {
            IsAuthenticating = false;
        }
    }

    /// <summary>
    /// Used at startup and on endpoint switch; with no token nothing is fetched and the previous
    /// name and email stay.
    /// </summary>
    private async Task UpdateUserDetailsAsync()
    {
        IsAuthenticating = true;
        try
        {
            var token = await OAuthProvider.GetSafeAccessTokenAsync();
            if (token != null)
                await UpdateUserDetailsAsync(token.Value);
        }
        finally { IsAuthenticating = false; }
    }

    /// <summary>
    /// Any failure, cancellation included, is logged and both fields show the localized
    /// unknown-item text instead.
    /// </summary>
    private async Task UpdateUserDetailsAsync(OAuthTokenInfo token, CancellationToken cancellationToken = default)
    {
        try
        {
            (string name, string email) = await OAuthProvider.GetUserInfoAsync(token, cancellationToken);
            LoggedInUser = name;
            LoggedInEmailAddress = email;
        }
        catch (Exception e)
        {
            _logger.LogException(e, "Could not retrieve user's identity details.");
            LoggedInUser = LoggedInEmailAddress = Generic_UnknownItem_Name;
        }
    }

    public void Logout()
    {
        OAuthProvider.Logout();
        // Clears the shown identity right away.
        LoggedInUser = LoggedInEmailAddress = null;
    }

    /// <summary>
    /// Returns which code kinds were newly stored. Example: a code valid for both, already stored
    /// as asset code, gives (false, true) and saves storage.
    /// </summary>
    public async Task<(bool AssetCode, bool MaterialCode)> RedeemPromoCodeAsync(string promoCode, CancellationToken cancellationToken = default)
    {
        try
        {
            // Lowercasing makes codes that differ only in case count as the same; a null code
            // throws here and lands in the catch.
            var normalizedPromoCode = promoCode.ToLower();
            // Both validations start before either is awaited, so they run concurrently.
            var assetCodeValidation = _assetAccessCodeApiClient.GetStateAsync(normalizedPromoCode, cancellationToken);
            var validateMaterialCodeTask = _materialAccessCodeClient.GetStateAsync(normalizedPromoCode, cancellationToken);

            bool isValidAssetCode = (await assetCodeValidation).IsValid;
            bool isValidMaterialCode = (await validateMaterialCodeTask).IsValid;
            if (!isValidAssetCode && !isValidMaterialCode)
            {
                PromoCodeError = PromoCode_InvalidCode_HelpText;
                return (false, false);
            }

            var promoCodes = _promoCodeStorage.LoadPromoCodes();
            // Add reports false for a code already present, which leads to the already-redeemed
            // error when nothing new was added.
            bool assetCodeAdded = isValidAssetCode && promoCodes.AssetCodes.Add(normalizedPromoCode);
            bool materialCodeAdded = isValidMaterialCode && promoCodes.MaterialCodes.Add(normalizedPromoCode);
            if (assetCodeAdded || materialCodeAdded)
            {
                _promoCodeStorage.StorePromoCodes(promoCodes);
                return (assetCodeAdded, materialCodeAdded);
            }

            PromoCodeError = PromoCode_AlreadyRedeemed_HelpText;
            return (false, false);
        }
        catch (Exception e)
        {
            // Cancellation and service errors both set the generic message before being rethrown
            // to the caller.
            PromoCodeError = PromoCode_GenericError_HelpText;
            _logger.LogException(e);
            throw;
        }
    }

    public void ClearPromoCodeError()
    {
        // Called when the code text changes.
        PromoCodeError = null;
    }
}
