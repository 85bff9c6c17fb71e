/*
 * Ranks licenses for selection: Prioritize sorts a whole list, while GetHighestPrioritizedLicense
 * picks one by simpler rules in the input's own order.
 */
using System.Linq;
using Eltador.License.Dto;

namespace Eltador.License
{
    public static class LicenseInfoPrioritizer
    {
        public static LicenseInfo[] Prioritize(LicenseInfo[] licenses)
        {
            // Sort keys in turn: storage location by ascending enum value, seat holders first,
            // error-free first, Fixed first, then most free seats; e.g. 10 seats with 7 used (3
            // free) ranks above 5 with 4 used (1 free).
            return licenses
                .OrderBy(x => x.LicenseKeyStorageLocation)
                .ThenByDescending(x => x.LicenseStatus.OccupiesSeat)
                .ThenByDescending(x => x.LicenseStatus.Error == LicenseError.NoError)
                .ThenByDescending(x => x.LicenseData.Type == LicenseType.Fixed)
                .ThenByDescending(x => x.LicenseData.TotalSeatsCount - x.LicenseStatus.UsedSeatsCount)
                .ToArray();
        }

        public static LicenseInfo GetHighestPrioritizedLicense(LicenseInfo[] licenses)
        {
            var occupyingSeats = licenses.Where(x => x.LicenseStatus.OccupiesSeat).FirstOrDefault();
            if (occupyingSeats != null)
            {
                return occupyingSeats;
            }
            // With no seat holder, the first error-free non-Fixed license with at least one free
            // seat wins; null if none qualifies.
            return licenses
                .Where(x => x.LicenseStatus.Error == LicenseError.NoError)
                .Where(x => x.LicenseData.Type != LicenseType.Fixed)
                .Where(x => (x.LicenseData.TotalSeatsCount - x.LicenseStatus.UsedSeatsCount) > 0)
                .FirstOrDefault();
        }
    }
}
