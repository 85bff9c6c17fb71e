/*
 * Lists the phases of a group drag, from start through updates to end.
 */
namespace Eltador.RendererApi
{
    public enum GroupDragState
    {
        DRAG_STARTED,
        DRAG_UPDATE,
        DRAG_ENDED,
    }
}
