/*
 * Holds one license's identifier, key, server status, data and key storage location, with a
 * default placeholder and a shallow copy.
 */
using Eltador.License.Dto;

namespace Eltador.License
{
    public class LicenseInfo
    {
        public string LicenseId { get; set; }

        public string LicenseKey { get; set; }

        public LicenseStatus LicenseStatus { get; set; }

        public LicenseData LicenseData { get; set; }

        public LicenseKeyStorageLocation LicenseKeyStorageLocation { get; set; }

        public static LicenseInfo Default()
        {
            // The placeholder has NoError but an Empty feature set and Undefined type, so IsValid
            // is true while IsFull and IsTrial are false.
            return new LicenseInfo
            {
                LicenseId = null,
                LicenseKey = string.Empty,
                LicenseKeyStorageLocation = LicenseKeyStorageLocation.None,
                LicenseStatus = new LicenseStatus
                {
                    Error = LicenseError.NoError,
                    FeatureSet = LicenseFeatureSet.Empty
                },
                LicenseData = new LicenseData
                {
                    Type = LicenseType.Undefined
                }
            };
        }

        public LicenseInfo Clone()
        {
            // MemberwiseClone copies references, so the clone shares LicenseStatus and LicenseData
            // with the original.
            return (LicenseInfo)MemberwiseClone();
        }
    }
}
