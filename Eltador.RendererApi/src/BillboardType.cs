using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// NO_UV_ATLAS shares value 0 with NO_BILLBOARD, so HasFlag(NO_UV_ATLAS) is always true and the
    /// two names cannot be told apart.
    /// </summary>
    [Flags]
    public enum BillboardType
    {
        /// <summary>
        /// No billboard
        /// </summary>
        NO_BILLBOARD = 0,

        /// <summary>
        /// Billboard
        /// </summary>
        BILLBOARD = 1,

        /// <summary>
        /// Billboard, visible by looking at its front, only back is transparent
        /// </summary>
        UV_ATLAS = 2,

        /// <summary>
        /// Billboard, visible from all angles but back
        /// </summary>
        NO_UV_ATLAS = 0, // default mode, but is a placeholder value for lightobject structs if nothing is set in those

        None = NO_BILLBOARD
    }
}
