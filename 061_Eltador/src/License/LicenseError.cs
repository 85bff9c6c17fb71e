namespace Eltador.License {
    public enum LicenseError {
        /// <summary>
        /// NoError is 0, the default of an unset field.
        /// </summary>
        NoError,
        NoSeatLeft,
        Expired,
        Revoked,
        InvalidKey,
        FingerprintError,
        ServiceIsUnavailable
    }

    public static class LicenseRequestConstants {
        /// <summary>
        /// Header names shared by the licensing requests and responses.
        /// </summary>
        public const string SignatureHeaderName = "X-Signature";
        public const string EnableResponseSigningHeaderName = "X-EnableResponseSigning";
        /// <summary>
        /// The header carries this exact string to switch signing on.
        /// </summary>
        public const string EnableResponseSigningEnabledValue = "true";
    }
}
