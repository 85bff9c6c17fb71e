using System;
using Eltador.License.Dto;

namespace Eltador.License.Client
{
    public class EndSessionResponse
    {
        public LicenseStatus LicenseStatus { get; set; }

        public string GracePeriodToken { get; set; }

        public DateTime ServerUtcNow { get; set; }
    }
}
