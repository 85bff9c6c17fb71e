namespace Eltador.License.Dto
{
    /// <summary>
    /// The data of an online licence key; everything else about it comes from the licence server.
    /// </summary>
    public class LicenseKeyData : ILicenseKeyData
    {
        public LicenseKeyType Type => LicenseKeyType.LicenseKey;

        public string LicenseId { get; set; }
    }
}
