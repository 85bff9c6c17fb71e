using Eltador.Gui.TrialWindow;
using Eltador.License;
using Eltador.License.Dto;
using Xunit;

namespace Eltador.Common.Gui.Tests;

/// <summary>
/// The licence window (trial, licence error, key entry) shows what the licence reports and lets the program go on only
/// while the licence itself reports a valid licence or trial, or once it accepted a key.
/// </summary>
public class LicenseWindowTests
{
    [Fact]
    public void ContinuingIsOfferedOnlyWhileTheLicenceReportsAValidTrial()
    {
        var trial = new TrialWindowViewModel(new StateLicense(LicenseType.Trial, LicenseError.NoError));
        Assert.True(trial.CanContinue);

        // Key-only input withdraws continuing even while the trial is valid.
        trial.IsOnlyLicenseKeyInput = true;
        Assert.False(trial.CanContinue);

        var expired = new TrialWindowViewModel(new StateLicense(LicenseType.Trial, LicenseError.Expired));
        // The expired state must be set up explicitly to get both the refusal and the expiry text.
        expired.SetupForLicenseError(LicenseError.Expired);
        Assert.False(expired.CanContinue);
        Assert.Equal(Localization.Licensing.LicenseWindow_TrialExpired_Body, expired.Message);
    }

    [Fact]
    public async Task ARefusedKeyKeepsTheWindowOpenWithTheReason()
    {
        var license = new StateLicense(LicenseType.Undefined, LicenseError.UnexpectedError) { KeyAnswer = LicenseError.InvalidKey };
        var viewModel = new TrialWindowViewModel(license) { IsOnlyLicenseKeyInput = true, IsEnteringLicenseKey = true };

        // An empty key is refused before it reaches the licence, so ReceivedKey stays null.
        Assert.False(await viewModel.ActivateLicenseKeyAsync());
        Assert.Null(license.ReceivedKey);

        // The surrounding spaces are trimmed before the key is passed on.
        viewModel.LicenseKey = " AAAA-BBBB ";
        Assert.False(await viewModel.ActivateLicenseKeyAsync());
        Assert.Equal("AAAA-BBBB", license.ReceivedKey);
        Assert.Equal(Localization.Licensing.LicenseWindow_Chaos_InvalidLicense_Error, viewModel.ErrorMessage);
        Assert.False(viewModel.CanContinue);
    }

    /// <summary>
    /// A licence in a fixed state; a key is answered with <see cref="KeyAnswer"/>.
    /// </summary>
    private sealed class StateLicense(LicenseType type, LicenseError error) : IEltadorLicense
    {
        public LicenseError KeyAnswer { get; init; }
        public string ReceivedKey { get; private set; }

        /// <summary>
        /// The expiry is ten days ahead, so only the given error decides the state under test.
        /// </summary>
        public LicenseInfo SelectedLicense { get; } = new()
        {
            LicenseData = new LicenseData { Type = type, ExpirationDateUtc = DateTime.UtcNow.AddDays(10) },
            LicenseStatus = new LicenseStatus { Error = error, FeatureSet = type == LicenseType.Trial ? LicenseFeatureSet.Trial : LicenseFeatureSet.Empty }
        };

        public IReadOnlyList<LicenseInfo> AllLicenses => [SelectedLicense];
        public event EventHandler SelectedLicenseChanged;
        public event EventHandler AllLicensesChanged;

        public Task<LicenseError> SetNewLicenseKeyAsync(string licenseKey)
        {
            ReceivedKey = licenseKey;
            return Task.FromResult(KeyAnswer);
        }

        /// <summary>
        /// Members the window must not call here throw, so any such call fails the test.
        /// </summary>
        public Task<ILicenseSession> EnterCriticalCodeAsync(bool silent = false) => throw new NotSupportedException();
        public Task<LicenseError> ActivateAsync(LicenseInfo license = null) => throw new NotSupportedException();
        public Task<LicenseError> DeactivateAsync(LicenseInfo license = null) => throw new NotSupportedException();
        public Task<LicenseError> RemoveAsync(LicenseInfo license = null) => throw new NotSupportedException();
        public Task UpdateAsync() => throw new NotSupportedException();
    }
}
