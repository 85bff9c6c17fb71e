using System;
using System.Linq;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Encodes a few of special cases for situations where the overall scene bounding box has changed
    /// </summary>
    /// <remarks>
    /// Those flags are encoded as a bit field, so can be combined if multiple cases apply simultaneously
    /// For details, see https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/enums
    /// </remarks>
    [Flags]
	public enum BoundingBoxFlags : UInt32
	{
        /// <summary>
        /// no special case applies
        /// </summary>
		NONE = 0,

        /// <summary>
        /// the simulation has reached a state where the scene was updated and is stable (for the moment)
        /// </summary>
        BOUNDING_BOX_UPDATED = 1 << 0,

        /// <summary>
        /// the scene is either too large or too small for Eltador to render properly (e.g. shadows may be displayed incorrectly)
        /// </summary>
        /// <remarks>
        /// From testing, the scene can easily go beyond 1,000,000m in any direction and will still appear more or less correct
        /// </remarks>
		BOUNDINGBOX_EXCEEDS_DIMENSION_THRESHOLD = 1 << 1,

        /// <summary>
        /// the scene is far away from the center, which could cause precision issues in the rendering
        /// </summary>
        /// <remarks>
        /// details: even though it's possible to move the scene far away from the center, the precision of the shadows may create visible artifacts.
        /// Calling back to that, the above-mentioned scene will still appear to be more or less correct. As there will be a tradeoff of shadow quality and
        /// scene size, this treshold could be subjected to further changes.
        /// </remarks>
		BOUNDINGBOX_OFF_CENTER = 1 << 2,
	}
}
