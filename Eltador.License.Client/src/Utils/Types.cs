namespace Eltador.License.Utils
{
    /// <summary>
    /// The claim types of a licence key (a JWT signed with the licence certificate's key).
    /// </summary>
    public static class Types
    {
        /// <summary>
        /// The key's <see cref="Eltador.License.Dto.LicenseKeyType"/>, by name.
        /// </summary>
        public const string LicenseKeyType = "licenseKeyType";

        public const string LicenseId = "licenseId";

        /// <summary>
        /// Key/value details of the licence holder, one JSON {"Key": ..., "Value": ...} per claim.
        /// </summary>
        public const string Product = "product";

        /// <summary>
        /// The base64 of the machine fingerprint the key is bound to; a key without it is valid on every machine.
        /// </summary>
        public const string Hash = "hash";
    }
}
