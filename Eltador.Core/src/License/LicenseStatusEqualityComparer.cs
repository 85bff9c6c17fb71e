/*
 * Compares license statuses by seat occupation, used seat count, feature set and error; two nulls
 * are equal and a null never equals a non-null status.
 */
using System.Collections.Generic;
using Eltador.License.Dto;

namespace Eltador.License
{
    internal class LicenseStatusEqualityComparer : IEqualityComparer<LicenseStatus>
    {
        /// <summary>
        /// Returns a new comparer on each access.
        /// </summary>
        public static LicenseStatusEqualityComparer Default => new LicenseStatusEqualityComparer();

        public bool Equals(LicenseStatus x, LicenseStatus y)
        {
            if (x is null && y is null)
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.OccupiesSeat == y.OccupiesSeat
                   && x.UsedSeatsCount == y.UsedSeatsCount
                   && x.FeatureSet == y.FeatureSet
                   && x.Error == y.Error;
        }

        /// <summary>
        /// Every status hashes to 0, so hashed collections decide membership by Equals alone.
        /// </summary>
        public int GetHashCode(LicenseStatus obj)
        {
            return 0;
        }
    }
}
