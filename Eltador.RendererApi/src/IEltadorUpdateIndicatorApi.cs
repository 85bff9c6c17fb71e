using GlmSharp;
using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Provides the API to display a manual update indicator.
    /// </summary>
    public interface IEltadorUpdateIndicatorApi
	{
        /// <summary>
        /// Show the indicator indicating that the world has been changed.
        /// </summary>
        /// <remarks>
        /// This is intended to be called while all GC-entities are locked to update the world: If eltador is not polling the world actively, this will just call back to the update event, otherwise it will emit the update information after Eltador has finished processing the current frame.
        /// </remarks>
        /// <param name="showUpdateIndicator">Defines if the update indicator should be displayed</param>
		EltadorResult ShowUpdateIndicator(bool showUpdateIndicator);
    }
}
