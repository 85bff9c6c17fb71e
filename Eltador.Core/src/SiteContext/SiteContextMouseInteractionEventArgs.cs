using System;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.SiteContext.DataTypes;

namespace Eltador.SiteContext
{
    /// <summary>
    /// A pointer event on a site context item in the renderer. Only clicks carry interaction
    /// parameters; other kinds hold default values.
    /// </summary>
    public class SiteContextMouseInteractionEventArgs : EventArgs
    {
        public SiteContextMetaData MetaData { get; }

        public RendererInstanceId InstanceId { get; }

        public EntityInteractionEventKind Kind { get; }

        public EltadorAPI.EntityMouseInteractionParams InteractionParams { get; }

        public SiteContextMouseInteractionEventArgs(SiteContextMetaData metaData, RendererInstanceId instanceId, EntityInteractionEventKind kind, EltadorAPI.EntityMouseInteractionParams interactionParams)
        {
            MetaData = metaData;
            InstanceId = instanceId;
            Kind = kind;
            InteractionParams = interactionParams;
        }
    }
}
