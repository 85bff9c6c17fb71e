using System;

namespace Eltador.License.Dto
{
    /// <summary>
    /// Properties of a licence that change how the client treats it.
    /// </summary>
    [Flags]
    public enum LicenseFlags
    {
        None = 0,

        /// <summary>
        /// A promotional licence: reported to the renderer as normal and never activated or deactivated here.
        /// </summary>
        Promo = 1,

        /// <summary>
        /// The licence may not run inside a hosting application: its dialog is shown even in silent mode.
        /// </summary>
        AppHostingDisabled = 2,

        /// <summary>
        /// An educational licence: shown as such in the account window's licence list.
        /// </summary>
        Educational = 4
    }
}
