using Eltador.License.Dto;

namespace Eltador.License.Client
{
    public class ActivateFixedLicenseResponse
    {
        public LicenseStatus LicenseStatus { get; set; }
    }
}
