using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// An annotation was hovered, selected or deselected; an id of zero means no annotation.
    /// </summary>
    public class AnnotationSelectionEventArgs : SelectionEventArgs
    {
        public int AnnotationId { get; }

        public AnnotationSelectionEventArgs(int annotationId, SelectionStatusChange statusChange)
            : base(statusChange)
        {
            AnnotationId = annotationId;
        }
    }
}
