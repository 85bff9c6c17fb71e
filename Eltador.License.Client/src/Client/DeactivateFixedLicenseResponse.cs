using Eltador.License.Dto;

namespace Eltador.License.Client
{
    public class DeactivateFixedLicenseResponse
    {
        public LicenseStatus LicenseStatus { get; set; }
    }
}
