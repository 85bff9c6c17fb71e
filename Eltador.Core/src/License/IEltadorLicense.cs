/*
 * Exposes the selected license and the full license list, each paired with a change event. Async
 * calls cover key entry, activation, deactivation, removal and update, and the first four return a
 * LicenseError.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Eltador.License.Dto;

namespace Eltador.License
{
    /// <summary>
    /// Provides the current license status and allows the enlisting of critical code.
    /// </summary>
    public interface IEltadorLicense
    {
        LicenseInfo SelectedLicense { get; }

        IReadOnlyList<LicenseInfo> AllLicenses { get; }

        event EventHandler SelectedLicenseChanged;

        event EventHandler AllLicensesChanged;

        Task<LicenseError> SetNewLicenseKeyAsync(string licenseKey);

        /// <summary>
        /// The returned ILicenseSession is IDisposable, so callers can hold it in a using block;
        /// silent defaults to false.
        /// </summary>
        Task<ILicenseSession> EnterCriticalCodeAsync(bool silent = false);

        /// <summary>
        /// Activate, deactivate and remove each take a license that defaults to null.
        /// </summary>
        Task<LicenseError> ActivateAsync(LicenseInfo license = null);

        Task<LicenseError> DeactivateAsync(LicenseInfo license = null);

        Task<LicenseError> RemoveAsync(LicenseInfo license = null);

        Task UpdateAsync();
    }
}
