/*
 * Asks the renderer to update its world and blocks until one frame has rendered; does nothing when
 * the world API is unavailable.
 */
using Eltador.RendererApi;


namespace Eltador.RendererAssetLibrary
{
    public static class RendererAssetInteractionHelper
    {
        public static void UpdateWorld(IEltadorInstance instance)
        {
            using var apiScope = instance.BeginApiScope();
            if (apiScope.TryGetWorldApi(out var worldApi))
            {
                worldApi.UpdateWorld(null);
                worldApi.WaitForNumFramesRendered(1);
            }
        }
    }
}
