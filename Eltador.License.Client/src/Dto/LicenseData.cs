using System;
using System.Collections.Generic;

namespace Eltador.License.Dto
{
    /// <summary>
    /// What the licence server (or a locally validated offline or grace-period key) tells about a licence.
    /// </summary>
    public class LicenseData
    {
        public LicenseType Type { get; set; }

        public LicenseFlags Flags { get; set; }

        public int TotalSeatsCount { get; set; }

        public DateTime CreationDateUtc { get; set; }

        public DateTime LastIssuedDateUtc { get; set; }

        public DateTime ExpirationDateUtc { get; set; }

        /// <summary>
        /// Key/value details of the licence holder, e.g. "Name" and "EmailAddress".
        /// </summary>
        public ICollection<KeyValuePair<string, string>> Metadata { get; set; }
    }
}
