using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eltador.License;
using Eltador.License.Dto;

namespace Eltador.Host
{
    /// <summary>
    /// The standalone host has no licence client (its web services hold none) and no key, so it
    /// holds no licence: the selected licence is the default one (no feature set, undefined type, so
    /// no feature check passes), keys are refused and no critical code may run.
    /// </summary>
    public class StandaloneEltadorLicense : IEltadorLicense
    {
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

        /// <summary>
        /// Refused: there is neither a seat nor a valid trial.
        /// </summary>
        public Task<ILicenseSession> EnterCriticalCodeAsync(bool silent = false)
        {
            return Task.FromException<ILicenseSession>(new InactiveLicenseException());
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
    }
}
