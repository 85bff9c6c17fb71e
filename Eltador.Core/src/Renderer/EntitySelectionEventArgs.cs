using GlmSharp;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// A renderer entity was hovered, selected or deselected. A model id of zero (or less) means no
    /// entity, so SelectedInstance is null.
    /// </summary>
    public class EntitySelectionEventArgs : SelectionEventArgs
    {
        public RendererInstanceId? SelectedInstance { get; }

        public EntitySelectionTargetType SelectionTargetType { get; }

        public vec3 WorldspacePosition { get; }

        public EntitySelectionEventArgs(int modelId, int instanceId, EntitySelectionTargetType selectionTargetType, SelectionStatusChange statusChange, vec3 worldspacePosition)
            : base(statusChange)
        {
            SelectedInstance = modelId > 0 ? new RendererInstanceId(modelId, instanceId) : null;
            SelectionTargetType = selectionTargetType;
            WorldspacePosition = worldspacePosition;
        }
    }
}
