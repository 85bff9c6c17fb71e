using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Comparer;
using Eltador.License.Dto;

namespace Eltador.License
{
    /// <summary>
    /// Defines equality between LicenseDatas.
    /// </summary>
    internal class LicenseDataEqualityComparer : IEqualityComparer<LicenseData>
    {
        /// <summary>
        /// Returns the default equality comparer for <see cref="LicenseData"/> objects, which compares values using equality.
        /// </summary>
        /// <value>The default instance of the <see cref="LicenseDataEqualityComparer"/> class.</value>
        public static LicenseDataEqualityComparer Default => new LicenseDataEqualityComparer();

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first item to compare.</param>
        /// <param name="y">The second item to compare.</param>
        /// <returns><c>true</c> if the specified items are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(LicenseData x, LicenseData y)
        {
            // Two nulls are equal; a single null is unequal.
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            // Only Type, TotalSeatsCount, ExpirationDateUtc and Metadata are compared; creation
            // and last-issued dates are ignored.
            return x.Type == y.Type && x.TotalSeatsCount == y.TotalSeatsCount && x.ExpirationDateUtc == y.ExpirationDateUtc && MetadataEquals(x.Metadata, y.Metadata);
        }

        /// <summary>
        /// Compares <see cref="LicenseData.Metadata"/> collections.
        /// </summary>
        /// <param name="x"><see cref="LicenseData.Metadata"/> to check.</param>
        /// <param name="y"><see cref="LicenseData.Metadata"/> to compare with.</param>
        /// <returns><c>true</c> if the specified collections are equal; otherwise, <c>false</c>.</returns>
        private static bool MetadataEquals(ICollection<KeyValuePair<string, string>> x, ICollection<KeyValuePair<string, string>> y)
        {
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            // Comparison depends on order, so the same pairs in a different order are unequal.
            return x.SequenceEqual(y, KeyValuePairEqualityComparer<string, string>.Default);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The System.Object for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(LicenseData obj)
        {
            // A constant hash keeps Equals consistent, but every item lands in the same bucket, so
            // hashed lookups degrade to linear scans.
            return 0;
        }
    }
}
