using System;
using System.Linq;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Settings flags for performance tradeoffs or lighting settings.
    /// </summary>
    [Flags]
    public enum RendererSettingFlags : UInt16
    {
        /// <summary>
        /// Enable no features.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Enable hardware ray tracing. Verifyable via <code>EltadorAPI.Eltador_GetFeatureSupport</code>.
        /// </summary>
        HARDWARE_RAYTRACING = 1 << 0,

        /// <summary>
        /// Enable raytraced sun shadows.
        /// </summary>
        RT_SUN_SHADOWS = 1 << 1,

        /// <summary>
        /// Enable raytraced artificial lights.
        /// Eltador artificial lights imitate the shape of a given luminaire.
        /// For example, a simple rectangle is imitated by its emissivity and a ligtht shining from its area.
        /// </summary>
        RT_ARTIFICIAL_LIGHTS = 1 << 2,

        /// <summary>
        /// Right now not in use, mimic grass sheets.
        /// </summary>
        GRASS_CARPET = 1 << 3,
    }
}
