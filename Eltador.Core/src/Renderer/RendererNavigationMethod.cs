/*
 * Two navigation methods: Teleport = 0 and Lookaround = 1 by declaration order.
 */
namespace Eltador.Renderer
{
    public enum RendererNavigationMethod
    {
        Teleport,
        Lookaround
    }
}
