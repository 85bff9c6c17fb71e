namespace Eltador.License
{
    /// <summary>
    /// Reflecting the status exposed by the renderer API.
    /// </summary>
    public enum RendererLicenseStatus
    {
        /// <summary>
        /// Regular status when not trialing and all is well.
        /// </summary>
        NORMAL,

        /// <summary>
        /// A trial action has been started and usage is permitted.
        /// </summary>
        TRIAL,

        /// <summary>
        /// The trial action has been required but rejected.
        /// </summary>
        TRIAL_EXPIRED,

        /// <summary>
        /// A regular license was to be activated but that process has failed.
        /// </summary>
        ACTIVATION_FAILED,

        /// <summary>
        /// The license previously activated has expired.
        /// </summary>
        LICENSE_EXPIRED,

        /// <summary>
        /// The license server has been unreachable for the purpose.
        /// </summary>
        SERVER_UNREACHABLE,

        /// <summary>
        /// The license server has no floating license slot available for the purpose.
        /// </summary>
        NO_FLOATING_SLOT,

        /// <summary>
        /// The license was deactivated by the user or the license server.
        /// </summary>
        DEACTIVATED,

        /// <summary>
        /// Catch-all for any renderer status that fits none of the members above.
        /// </summary>
        GENERIC_ERROR
    }
}
