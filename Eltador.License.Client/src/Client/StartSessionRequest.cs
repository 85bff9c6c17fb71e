using Eltador.License.Dto;

namespace Eltador.License.Client
{
    /// <summary>
    /// Asks for a seat of the licence for this machine.
    /// </summary>
    public class StartSessionRequest
    {
        public string LicenseKey { get; set; }

        public byte[] Fingerprint { get; set; }

        public LicenseClientMetadata Metadata { get; set; }
    }
}
