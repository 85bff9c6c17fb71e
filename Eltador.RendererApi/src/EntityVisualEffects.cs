/*
 * Lists visual effects for entities, with NONE as the zero default.
 */
namespace Eltador.RendererApi
{
    public enum EntityVisualEffects
    {
        NONE,
        COLOR,
        DESATURATED,
        OUTLINE,
        ICON_COLOR
    }
}
