using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// A mouse interaction of the renderer with one entity; the params are those the renderer
    /// reported with it.
    /// </summary>
    public class EntityMouseInteractionEventArgs : EventArgs
    {
        public RendererInstanceId Entity { get; }

        public EntityInteractionEventKind Action { get; }

        public EltadorAPI.EntityMouseInteractionParams InteractionParams { get; }

        public EntityMouseInteractionEventArgs(RendererInstanceId entity, EntityInteractionEventKind action, in EltadorAPI.EntityMouseInteractionParams interactionParams)
        {
            Entity = entity;
            Action = action;
            InteractionParams = interactionParams;
        }
    }
}
