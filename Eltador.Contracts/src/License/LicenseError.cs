namespace Eltador.License.Dto {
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
        ServiceIsUnavailable,
        /// <summary>
        /// The server reports the grace period: the stored grace-period token stands in for the licence.
        /// </summary>
        GracePeriod,
        /// <summary>
        /// The licence client failed (no reply, an unsigned reply, an exception).
        /// </summary>
        UnexpectedError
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
