namespace LicenseClient
{
    /// <summary>
    /// Authentication state that is reported by IAuthenticationService.
    /// </summary>
    public enum AuthStatus
    {
        /// <summary>
        ///     not yet authenticated
        /// </summary>
        Unauthenticated,

        /// <summary>
        ///     successfully authenticated
        /// </summary>
        Authenticated
    }
}
