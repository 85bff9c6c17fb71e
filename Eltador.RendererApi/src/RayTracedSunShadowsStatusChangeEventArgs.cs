using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Carries one status change of ray-traced sun shadows.
    /// </summary>
    public class RayTracedSunShadowsStatusChangeEventArgs : EventArgs
    {
        /// <summary> Describes the status change that happened w.r.t. Ray Traced Sun Shadows.
        /// </summary>
        public RayTracedSunShadowStatusChange StatusChange { get; }

        public RayTracedSunShadowsStatusChangeEventArgs(RayTracedSunShadowStatusChange statusChange)
        {
            this.StatusChange = statusChange;
        }
    }
}
