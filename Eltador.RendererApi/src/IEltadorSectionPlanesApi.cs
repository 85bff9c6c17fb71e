using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Provides API for controlling section planes.
    /// </summary>
	public interface IEltadorSectionPlanesApi
    {
        /// <summary>
        /// Defines one or more section planes.
        /// </summary>
        EltadorResult SetSectionPlanes(vec4[] planeData);

        /// <summary>
        /// Removes all defined section planes.
        /// </summary>
        EltadorResult RemoveAllSectionPlanes();
    }
}
