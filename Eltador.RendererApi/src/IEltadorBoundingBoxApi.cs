using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Extends the renderer with notifications for updating bounding box resize behaviour.
    /// </summary>
	public interface IEltadorBoundingBoxApi
	{
        /// <summary>
        /// Extends the renderer with notifications for updating bounding box resize behaviour.
        /// </summary>
        /// <remarks>Supplying `null` will unregister the callback.</remarks>
        /// <param name="eventMask">Flags to subscribe to.</param>
        /// <param name="boundingBoxCallback">Callback to call when EltadorAPI detects a bounding box change.</param>
        /// <param name="userData">Data passed opaquely into the callback.</param>
		EltadorResult RegisterBoundingBoxCallback(BoundingBoxFlags eventMask, EltadorAPI.BoundingBoxCallbackProc? boundingBoxCallback, IntPtr userData);
	}
}
