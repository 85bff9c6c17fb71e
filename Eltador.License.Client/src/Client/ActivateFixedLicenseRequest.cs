namespace Eltador.License.Client
{
    /// <summary>
    /// Binds a seat of a fixed licence to this machine.
    /// </summary>
    public class ActivateFixedLicenseRequest
    {
        public string LicenseKey { get; set; }

        public byte[] Fingerprint { get; set; }

        public string MachineName { get; set; }
    }
}
