using System;

namespace Eltador.License.Dto
{
    /// <summary>
    /// The data of a grace-period token, which the server hands out to bridge the time it cannot be reached.
    /// </summary>
    public class GracePeriodKeyData : ILicenseKeyData
    {
        public LicenseKeyType Type => LicenseKeyType.GracePeriodToken;

        public string LicenseId { get; set; }

        public DateTime IssuedAt { get; set; }

        public DateTime Expires { get; set; }
    }
}
