namespace Eltador.RendererApi
{
    /// <summary>
    /// Status of Raytraced light sources.
    /// </summary>
	public enum RayTracedLightingStatusChange : int
	{
        /// <summary>
        /// Raytraced lighting was turned off due to quality constraints.
        /// </summary>
        OFF = 0,

        /// <summary>
        /// Raytraced lighting was turned on (so for example its light is shining).
        /// </summary>
        ON = 1,
	}
}
