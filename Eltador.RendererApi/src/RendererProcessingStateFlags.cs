using System;
using System.Linq;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Holds special situations that can be reported for the renderer processing state
    /// </summary>
    /// <remarks>
    /// Those flags are encoded as a bit field, so can be combined if multiple cases apply simultaneously
    /// For details, see https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/enums
    /// </remarks>
    [Flags]
	public enum RendererProcessingStateFlags : UInt32
	{
        /// <summary>
        /// The renderer is idle and ready to process internal requests
        /// </summary>
		IDLE = 0,

        /// <summary>
        /// The renderer is in the process of applying world updates
        /// </summary>
        WORLD_UPDATE_IN_PROGRESS = 1 << 0,

        /// <summary>
        /// The renderer is loading texture files from disk
        /// </summary>
        /// <remarks>
        /// This can take a while, especially if the textures are large.
        /// During this time, the content of the view will be hidden (with blank spaces) or using default textures such as "wireframe" shading.
        /// It can be prevented by using only supported image formats in the UI material editor
        /// </remarks>
        TEXTURE_LOADING_IN_PROGRESS = 1 << 1,

        /// <summary>
        /// The renderer is rebuilding its acceleration data structures
        /// </summary>
        /// <remarks>
        /// This may reduce interactivity during this time, especially when many nodes have to be rebuilt from scratch (e.g. large families of instances)
        /// </remarks>
        BVH_BUILD_IN_PROGRESS = 1 << 2,
	}
}
