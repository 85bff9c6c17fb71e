namespace Eltador.License.Client
{
    /// <summary>
    /// Asks for the current licence key that replaces a key of the older licensing library.
    /// </summary>
    public class ConvertCryptoLicenseKeyRequest
    {
        public string LicenseKey { get; set; }
    }
}
