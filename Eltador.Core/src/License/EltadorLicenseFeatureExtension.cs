/*
 * Maps license state to feature availability: EXE export and web standalone need the Full feature
 * set, while screenshot, video and panorama accept Full or Trial.
 */
namespace Eltador.License
{
    public static class EltadorLicenseFeatureExtension
    {
        public static bool IsExeExportAvailable(this IEltadorLicense license)
        {
            return license.IsFullFeatureSet();
        }

        public static bool IsFeatureWebStandaloneAvailable(this IEltadorLicense license)
        {
            return license.IsFullFeatureSet();
        }

        public static bool IsScreenshotAvailable(this IEltadorLicense license)
        {
            return license.IsFullFeatureSet() || license.IsTrialFeatureSet();
        }

        public static bool IsVideoAvailable(this IEltadorLicense license)
        {
            return license.IsFullFeatureSet() || license.IsTrialFeatureSet();
        }

        public static bool IsPanoramaAvailable(this IEltadorLicense license)
        {
            return license.IsFullFeatureSet() || license.IsTrialFeatureSet();
        }

        public static bool IsStartEltadorAvailable(this IEltadorLicense license)
        {
            // Starting requires a valid license, and a Fixed license must also hold a seat; other
            // types need no seat.
            return license.IsValid() && (license.Type() != Eltador.License.Dto.LicenseType.Fixed || license.OccupiesSeat());
        }
    }
}
