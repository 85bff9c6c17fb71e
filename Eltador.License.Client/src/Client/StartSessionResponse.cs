using System;
using Eltador.License.Dto;

namespace Eltador.License.Client
{
    public class StartSessionResponse
    {
        public LicenseStatus LicenseStatus { get; set; }

        /// <summary>
        /// The key the next heartbeat sends; null keeps the current one.
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// The seat is held until then unless a heartbeat comes first.
        /// </summary>
        public DateTime ServerUtcValidUntil { get; set; }

        public string GracePeriodToken { get; set; }

        public DateTime ServerUtcNow { get; set; }
    }
}
