/*
 * Holds the three string fields that ActivationClient serializes as its JSON body.
 */
namespace LicenseClient
{
    public class LicenseRequest
    {
        public string Fingerprint { get; set; }

        public string Language { get; set; }

        public string LicenseId { get; set; }
    }
}
