using System;

namespace Eltador.SiteModels
{
    /// <summary>
    /// Indicates which kinds of geometry are requested for the site model.
    /// </summary>
    [Flags]
    public enum GeometrySelections
    {
        /// <summary>
        /// Indicates that buildings are to be requested.
        /// </summary>
        Buildings = 1 << 0,

        /// <summary>
        /// Indicates that street are to be requested.
        /// </summary>
        Streets = 1 << 1,

        /// <summary>
        /// Indicates that landmarks are to be requested.
        /// </summary>
        Landmarks = 1 << 2,

        /// <summary>
        /// Indicates that topography is to be requested.
        /// </summary>
        Topography = 1 << 3
    }
}
