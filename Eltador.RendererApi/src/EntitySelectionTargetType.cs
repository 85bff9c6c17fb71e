/*
 * Lists entity selection targets; GEOMETRY is the only member, value 0.
 */
namespace Eltador.RendererApi
{
    public enum EntitySelectionTargetType
    {
        GEOMETRY
    }
}
