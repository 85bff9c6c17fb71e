using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Composite type to identify a specific type, instance ID pair.
    /// </summary>
    [Serializable]
    public struct EntityTypeInstanceId
    {
        public SceneEntityType Type;

        public ModelEntityId EntityId;

        /// <summary>
        /// Both values are copied as given. Nothing checks that the id belongs to the type.
        /// </summary>
        public EntityTypeInstanceId(SceneEntityType type, ModelEntityId entityId)
        {
            Type = type;
            EntityId = entityId;
        }
    }
}
