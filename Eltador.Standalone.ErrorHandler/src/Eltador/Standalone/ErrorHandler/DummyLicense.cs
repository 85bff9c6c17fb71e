using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eltador.License;
using Eltador.License.Dto;

namespace Eltador.Standalone.ErrorHandler
{
    /// <summary>
    /// The error handler holds no licence: the selected licence is the default one (no feature set, undefined
    /// type, so no feature check passes), keys are refused and no critical code may run. The feedback form only
    /// reads it.
    /// </summary>
    public class DummyLicense : IEltadorLicense, IDisposable
    {
        #region Implementation of IEltadorLicense

        public LicenseInfo SelectedLicense { get; } = LicenseInfo.Default();

        public IReadOnlyList<LicenseInfo> AllLicenses => new[] { SelectedLicense };

        public event EventHandler SelectedLicenseChanged
        {
            add { }
            remove { }
        }

        public event EventHandler AllLicensesChanged
        {
            add { }
            remove { }
        }

        public Task<LicenseError> SetNewLicenseKeyAsync(string licenseKey)
        {
            return Task.FromResult(LicenseError.InvalidKey);
        }

        public Task<ILicenseSession> EnterCriticalCodeAsync(bool silent = false)
        {
            return Task.FromException<ILicenseSession>(new InvalidOperationException("The error handler holds no licence."));
        }

        public Task<LicenseError> ActivateAsync(LicenseInfo license = null)
        {
            return Task.FromResult(LicenseError.InvalidKey);
        }

        public Task<LicenseError> DeactivateAsync(LicenseInfo license = null)
        {
            return Task.FromResult(LicenseError.InvalidKey);
        }

        public Task<LicenseError> RemoveAsync(LicenseInfo license = null)
        {
            return Task.FromResult(LicenseError.InvalidKey);
        }

        public Task UpdateAsync()
        {
            return Task.CompletedTask;
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
