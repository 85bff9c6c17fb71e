/*
 * Lists group translation directions: a horizontal plane or a vertical axis.
 */
namespace Eltador.RendererApi
{
    public enum GroupTranslationDirection
    {
        HORIZONTAL_PLANE,
        VERTICAL_AXIS
    }
}
