/*
 * Pairs a sent model with one instance id. Converting to RendererInstanceId casts both ids to uint
 * and always marks the entity as geometry.
 */
using Eltador.Renderer;
using System;

namespace Eltador.WorldTransfer
{

    public class SentModelInstance
    {
        public SentModel Model { get; set; }
        public int InstanceId { get; set; }

        public static implicit operator RendererInstanceId(SentModelInstance instance) =>
            new()
            {
                InstanceId = (uint)instance.InstanceId,
                ModelId = (uint)instance.Model.ModelId,
                Type = RendererApi.SceneEntityType.GEOMETRY
            };
    }
}
