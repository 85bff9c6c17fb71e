/*
 * Builds LicenseData and LicenseStatus objects for licenses that come from offline keys, from
 * grace-period keys, or from no key at all, and turns a license error into a status. Each call
 * returns a new object. The key-based builders copy the issue and expiry times from the key data
 * and set the seat count to one.
 */
using System;
using Eltador.License.Dto;

namespace Eltador.License
{
    internal static class LicenseInformationHelper
    {
        /// <summary>
        /// The issue time serves as both the creation and the last-issued date, and the key's
        /// metadata is copied over.
        /// </summary>
        public static LicenseData GetOfflineLicenseData(OfflineKeyData offlineKeyData)
        {
            return new LicenseData
            {
                Type = LicenseType.Offline,
                TotalSeatsCount = 1,
                CreationDateUtc = offlineKeyData.IssuedAt,
                LastIssuedDateUtc = offlineKeyData.IssuedAt,
                ExpirationDateUtc = offlineKeyData.Expires,
                Metadata = offlineKeyData.Metadata
            };
        }

        /// <summary>
        /// Unlike the offline builder, this leaves Metadata unset.
        /// </summary>
        public static LicenseData GetGracePeriodLicenseData(GracePeriodKeyData gracePeriodKeyData)
        {
            return new LicenseData
            {
                Type = LicenseType.GracePeriod,
                TotalSeatsCount = 1,
                CreationDateUtc = gracePeriodKeyData.IssuedAt,
                LastIssuedDateUtc = gracePeriodKeyData.IssuedAt,
                ExpirationDateUtc = gracePeriodKeyData.Expires,
            };
        }

        /// <summary>
        /// Only Type is set; dates, seat counts and metadata keep their defaults.
        /// </summary>
        public static LicenseData GetUndefinedLicenseData()
        {
            return new LicenseData
            {
                Type = LicenseType.Undefined
            };
        }

        /// <summary>
        /// A None error yields a seat-holding, fully featured status with one used seat. Any other
        /// error yields no seat and the Enterprise feature set.
        /// </summary>
        public static LicenseStatus GetLicenseStatus(LicenseError licenseError)
        {
            if (licenseError == LicenseError.NoError)
            {
                return new LicenseStatus
                {
                    OccupiesSeat = true,
                    UsedSeatsCount = 1,
                    FeatureSet = LicenseFeatureSet.Full,
                    Error = LicenseError.NoError
                };
            }
            // For example, an Expired error gives no held seat and the Empty feature set, so
            // IsFullFeatureSet is false.
            return new LicenseStatus
            {
                OccupiesSeat = false,
                UsedSeatsCount = 0,
                FeatureSet = LicenseFeatureSet.Empty,
                Error = licenseError
            };
        }
    }
}
