using Eltador.License.Dto;

namespace Eltador.License.Client
{
    /// <summary>
    /// Asks for the data and status of a licence key on this machine; an empty key asks for the trial.
    /// </summary>
    public class GetLicenseDataRequest
    {
        public string LicenseKey { get; set; }

        public byte[] Fingerprint { get; set; }

        public LicenseClientMetadata Metadata { get; set; }
    }
}
