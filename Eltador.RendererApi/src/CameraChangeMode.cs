using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// While moving a camera, how to handle collisions with the environment.
    /// </summary>
	public enum CameraChangeMode : UInt32
	{
        /// <summary>
        /// move to a new position, clipping with geometry in the scene is allowed
        /// </summary>
        /// <remarks>
        /// this can results in a camera position left of a wall or the ground seen if in first person navigation mode,
        /// third person navigation mode will increase the distance from the character
        /// </remarks>
        POSITION = 0,

        /// <summary>
        /// move to a new position, always try to prevent clipping with geometry along the radius of the current navigation mode
        /// </summary>
        /// <remarks>
        /// in first person navigation, this means e.g. keeping the specified camera eye height,
        /// where third-person navigation mode will reduce the distance from the character if a collision is detected
        /// </remarks>
        POSITION_ENSURE_ABOVE,
    }
}
