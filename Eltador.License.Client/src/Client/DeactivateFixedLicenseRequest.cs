namespace Eltador.License.Client
{
    /// <summary>
    /// Frees the seat of a fixed licence that this machine holds.
    /// </summary>
    public class DeactivateFixedLicenseRequest
    {
        public string LicenseKey { get; set; }

        public byte[] Fingerprint { get; set; }
    }
}
