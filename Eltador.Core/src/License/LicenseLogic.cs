/*
 * Turns the selected license into feature flags and a renderer license status. The constructor
 * computes the flags once and subscribes to two events. When the renderer starts, it receives the
 * current status. When the selected license changes, the status is re-sent and the flags are
 * recomputed. The status mapping checks, in order, for an undefined feature set or type, then a
 * promo license, and only then the license error and type.
 */
using System;
using Eltador.License.Dto;
using Eltador.RendererApi;

namespace Eltador.License
{
    public class LicenseLogic : ObservableObject, ILicenseLogic
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IEltadorLicense _license;

        /// <summary>
        /// Each of these fields is changed only by Update, through its property's private setter
        /// and SetProperty.
        /// </summary>
        private bool _isBuyEltadorButtonVisible;

        private bool _isFeatureExeExportAvailable;
        private bool _isFeatureScreenshotAvailable;
        private bool _isFeatureVideoAvailable;
        private bool _isFeaturePanoramaAvailable;
        private bool _isFeatureWebStandaloneAvailable;
        private bool _isFeatureStartEltadorAvailable;

        public LicenseLogic(IEltadorInstance eltadorInstance, IEltadorLicense license)
        {
            _eltadorInstance = eltadorInstance;
            _license = license;

            // Flags are filled before the subscriptions are added, so they are valid once
            // construction ends; no status is sent to the renderer at this point.
            Update();
            // Each renderer start re-sends the status, even if the license has not changed.
            _eltadorInstance.EltadorStarted += (sender, args) => { SendToEltador(); };
            _license.SelectedLicenseChanged += (sender, args) =>
            {
                // Both calls read _license directly, so sending before refreshing does not change
                // the values sent.
                SendToEltador();
                Update();
            };
        }

        public bool IsFeatureExeExportAvailable
        {
            get => _isFeatureExeExportAvailable;
            private set => SetProperty(ref _isFeatureExeExportAvailable, value);
        }

        public bool IsFeatureScreenshotAvailable
        {
            get => _isFeatureScreenshotAvailable;
            private set => SetProperty(ref _isFeatureScreenshotAvailable, value);
        }

        public bool IsBuyEltadorButtonVisible
        {
            get => _isBuyEltadorButtonVisible;
            private set => SetProperty(ref _isBuyEltadorButtonVisible, value);
        }

        public bool IsFeatureVideoAvailable
        {
            get => _isFeatureVideoAvailable;
            private set => SetProperty(ref _isFeatureVideoAvailable, value);
        }

        public bool IsFeaturePanoramaAvailable
        {
            get => _isFeaturePanoramaAvailable;
            private set => SetProperty(ref _isFeaturePanoramaAvailable, value);
        }

        public bool IsFeatureWebStandaloneAvailable
        {
            get => _isFeatureWebStandaloneAvailable;
            private set => SetProperty(ref _isFeatureWebStandaloneAvailable, value);
        }

        public bool IsFeatureStartEltadorAvailable
        {
            get => _isFeatureStartEltadorAvailable;
            private set => SetProperty(ref _isFeatureStartEltadorAvailable, value);
        }

        private void Update()
        {
            IsBuyEltadorButtonVisible = _license.CanBeUpgraded();
            IsFeatureExeExportAvailable = _license.IsExeExportAvailable();
            IsFeatureScreenshotAvailable = _license.IsScreenshotAvailable();
            IsFeatureVideoAvailable = _license.IsVideoAvailable();
            IsFeaturePanoramaAvailable = _license.IsPanoramaAvailable();
            IsFeatureWebStandaloneAvailable = _license.IsFeatureWebStandaloneAvailable();
            IsFeatureStartEltadorAvailable = _license.IsStartEltadorAvailable();
        }

        /// <summary>
        /// If the settings API cannot be obtained, nothing is sent and no error is raised; the API
        /// scope is disposed either way.
        /// </summary>
        private void SendToEltador()
        {
            using (var eltadorApi = _eltadorInstance.BeginApiScope())
            {
                if (eltadorApi.TryGetSettingsApi(out var settingsApi))
                {
                    // The enum is sent as the decimal text of its integer value under the
                    // "lic_status" setting.
                    var status = (int)GetRendererLicenseStatus(_license);
                    settingsApi.SetSettingsValue("lic_status", status.ToString());
                }
            }
        }

        /// <summary>
        /// Undefined data is checked first and promo second, so a promo license maps to NORMAL
        /// whatever its error; for example, a promo license with an Expired error still gives
        /// NORMAL.
        /// </summary>
        internal static RendererLicenseStatus GetRendererLicenseStatus(IEltadorLicense license)
        {
            if (license.FeatureSet() == LicenseFeatureSet.Undefined || license.Type() == LicenseType.Undefined)
                return RendererLicenseStatus.GENERIC_ERROR;

            if (license.IsPromo())
                return RendererLicenseStatus.NORMAL;

            switch (license.Error())
            {
                case LicenseError.NoError:
                    return GetStatusForNoError(license.Type());
                case LicenseError.NoSeatLeft:
                    return GetStatusForNoSeatLeftError(license.Type());
                case LicenseError.Expired:
                    return GetStatusForExpiredError(license.Type());
                case LicenseError.Revoked:
                    // Revocation maps to DEACTIVATED for every license type.
                    return RendererLicenseStatus.DEACTIVATED;
                case LicenseError.ServiceIsUnavailable:
                    return RendererLicenseStatus.SERVER_UNREACHABLE;
                default:
                    return RendererLicenseStatus.GENERIC_ERROR;
            }
        }

        /// <summary>
        /// Grace-period licenses count as NORMAL here. Undefined types never reach this method,
        /// because they are caught earlier.
        /// </summary>
        private static RendererLicenseStatus GetStatusForNoError(LicenseType type)
        {
            switch (type)
            {
                case LicenseType.Fixed:
                case LicenseType.Floating:
                case LicenseType.Offline:
                case LicenseType.GracePeriod:
                    return RendererLicenseStatus.NORMAL;
                case LicenseType.Trial:
                    return RendererLicenseStatus.TRIAL;
                default:
                    return RendererLicenseStatus.GENERIC_ERROR;
            }
        }

        /// <summary>
        /// Only Fixed and Floating licenses are told apart; for example, a Trial license with no
        /// seat left gives GENERIC_ERROR.
        /// </summary>
        private static RendererLicenseStatus GetStatusForNoSeatLeftError(LicenseType type)
        {
            switch (type)
            {
                case LicenseType.Fixed:
                    return RendererLicenseStatus.DEACTIVATED;
                case LicenseType.Floating:
                    return RendererLicenseStatus.NO_FLOATING_SLOT;
                default:
                    return RendererLicenseStatus.GENERIC_ERROR;
            }
        }

        /// <summary>
        /// A GracePeriod license that has expired falls to the default case and gives
        /// GENERIC_ERROR, not LICENSE_EXPIRED.
        /// </summary>
        private static RendererLicenseStatus GetStatusForExpiredError(LicenseType type)
        {
            switch (type)
            {
                case LicenseType.Fixed:
                case LicenseType.Floating:
                case LicenseType.Offline:
                    return RendererLicenseStatus.LICENSE_EXPIRED;
                case LicenseType.Trial:
                    return RendererLicenseStatus.TRIAL_EXPIRED;
                default:
                    return RendererLicenseStatus.GENERIC_ERROR;
            }
        }
    }
}
