/*
 * Extension methods that answer license questions for the rest of the program. They read the
 * selected license's status, data and storage location, and in one case the full license list.
 * Small predicates build on each other: IsValid, IsFull and IsTrial combine into IsFullValid,
 * IsTrialValid and IsTrialExpired. The activation checks mix license type, seat and promo flag.
 * Most members dereference SelectedLicense and its LicenseStatus directly, so both must be set
 * before any call.
 */
using System.Linq;

namespace Eltador.License
{
    public static class EltadorLicenseExtension
    {
        public static Eltador.License.Dto.LicenseError Error(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseStatus.Error;
        }

        public static Eltador.License.Dto.LicenseFeatureSet FeatureSet(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseStatus.FeatureSet;
        }

        public static Eltador.License.Dto.LicenseType Type(this IEltadorLicense license)
        {
            // Only this accessor tolerates missing LicenseData, mapping it to Undefined, so IsFull
            // and IsTrial return false instead of throwing for an empty license.
            return license.SelectedLicense.LicenseData?.Type ?? Eltador.License.Dto.LicenseType.Undefined;
        }

        public static bool OccupiesSeat(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseStatus.OccupiesSeat;
        }

        public static bool IsValid(this IEltadorLicense license)
        {
            // GracePeriod counts as valid alongside NoError, so a license running on its grace
            // period still passes IsFullValid and IsTrialValid.
            return license.Error() == Eltador.License.Dto.LicenseError.NoError || license.Error() == Eltador.License.Dto.LicenseError.GracePeriod;
        }

        public static bool IsFull(this IEltadorLicense license)
        {
            // A GracePeriod license type is treated as full, the same as Fixed and Floating.
            return license.Type() == Eltador.License.Dto.LicenseType.Fixed || license.Type() == Eltador.License.Dto.LicenseType.Floating || license.Type() == Eltador.License.Dto.LicenseType.GracePeriod;
        }

        public static bool IsFullFeatureSet(this IEltadorLicense license)
        {
            return license.FeatureSet() == Eltador.License.Dto.LicenseFeatureSet.Full;
        }

        public static bool IsTrial(this IEltadorLicense license)
        {
            return license.Type() == Eltador.License.Dto.LicenseType.Trial;
        }

        public static bool IsTrialFeatureSet(this IEltadorLicense license)
        {
            return license.FeatureSet() == Eltador.License.Dto.LicenseFeatureSet.Trial;
        }

        public static bool IsExpired(this IEltadorLicense license)
        {
            return license.Error() == Eltador.License.Dto.LicenseError.Expired;
        }

        public static bool IsFullValid(this IEltadorLicense license)
        {
            return license.IsFull() && license.IsValid();
        }

        public static bool IsTrialValid(this IEltadorLicense license)
        {
            return license.IsTrial() && license.IsValid();
        }

        public static bool IsTrialExpired(this IEltadorLicense license)
        {
            return license.IsTrial() && license.IsExpired();
        }

        public static bool IsPromo(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseData.Flags.HasFlag(Eltador.License.Dto.LicenseFlags.Promo);
        }

        public static bool CanBeUpgraded(this IEltadorLicense license)
        {
            // True unless the feature set is Full and there is no error; for example, a Full
            // feature set with a GracePeriod error can still be upgraded.
            return license.FeatureSet() != Eltador.License.Dto.LicenseFeatureSet.Full || license.Error() != Eltador.License.Dto.LicenseError.NoError;
        }

        public static bool CanBeRemoved(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseKeyStorageLocation == LicenseKeyStorageLocation.LocalCurrentUser;
        }

        public static bool CanBeActivated(this IEltadorLicense license)
        {
            // Activation needs a Fixed, non-promo license that holds no seat yet, the mirror of
            // CanBeDeactivated, which also requires the key to be stored in LocalCurrentUser.
            return license.Type() == Eltador.License.Dto.LicenseType.Fixed && !license.OccupiesSeat() && !license.IsPromo();
        }

        public static bool CanBeDeactivated(this IEltadorLicense license)
        {
            return license.Type() == Eltador.License.Dto.LicenseType.Fixed && license.OccupiesSeat() && license.SelectedLicense.LicenseKeyStorageLocation == LicenseKeyStorageLocation.LocalCurrentUser && !license.IsPromo();
        }

        public static bool FixedSeatLicenseIsUsed(this IEltadorLicense license)
        {
            // Looks across AllLicenses rather than the selected one, and checks only the type, not
            // whether a seat is held.
            return license.AllLicenses.Any((LicenseInfo l) => l.LicenseData.Type == Eltador.License.Dto.LicenseType.Fixed);
        }

        public static string GetEmailAddress(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseData.GetMetadataFieldOrDefault("EmailAddress", string.Empty);
        }

        public static string GetUserFullName(this IEltadorLicense license)
        {
            return license.SelectedLicense.LicenseData.GetMetadataFieldOrDefault("Name", string.Empty);
        }

        public static string GetLicenseInfo(this IEltadorLicense license)
        {
            if (license.SelectedLicense.LicenseData?.Metadata != null)
            {
                // Joins each metadata pair as key=value with '#' between pairs, e.g. keys Name and
                // Id with values x and 7 give "Name=x#Id=7".
                return string.Join("#", from m in license.SelectedLicense.LicenseData.Metadata
                                        select m.Key + "=" + m.Value);
            }
            return string.Empty;
        }

        public static void VerifyContentFeatureAvailability(this IEltadorLicense license)
        {
            // Content features require a held seat or a valid trial; a valid full license without
            // a seat, such as an inactive Fixed one, throws.
            if (!license.OccupiesSeat() && !license.IsTrialValid())
            {
                throw new InactiveLicenseException();
            }
        }
    }
}
