using System;
using Eltador.License.Dto;

namespace Eltador.License.Client
{
    public class GetLicenseDataResponse
    {
        public string LicenseId { get; set; }

        public LicenseStatus LicenseStatus { get; set; }

        public LicenseData LicenseData { get; set; }

        /// <summary>
        /// A new grace-period token, or empty when the server sends none.
        /// </summary>
        public string GracePeriodToken { get; set; }

        /// <summary>
        /// The server's clock; DateTime.MinValue when it sends none.
        /// </summary>
        public DateTime ServerUtcNow { get; set; }
    }
}
