using System;
using System.Collections.Generic;

namespace Eltador.License.Dto
{
    /// <summary>
    /// The data of an offline key, which is validated on this machine alone until it expires.
    /// </summary>
    public class OfflineKeyData : ILicenseKeyData
    {
        public LicenseKeyType Type => LicenseKeyType.OfflineKey;

        public string LicenseId { get; set; }

        public DateTime IssuedAt { get; set; }

        public DateTime Expires { get; set; }

        public ICollection<KeyValuePair<string, string>> Metadata { get; set; }
    }
}
