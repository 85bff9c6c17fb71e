/*
 * Adds a request to start the renderer to the shared rendering sync contract.
 */
using Eltador.Cad.RenderingSync;

namespace Eltador.Archicad.Plugin.RenderingSync;

public interface IArchicadRenderingSync : ICadRenderingSync
{
    Task RequestStartRendererAsync();
}
