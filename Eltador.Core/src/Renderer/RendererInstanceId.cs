using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// Identifies a rendered instance by model id, instance id and entity type. Two ids are equal
    /// only when all three match.
    /// </summary>
    public struct RendererInstanceId
    {
        public SceneEntityType Type { get; init; }
        public uint ModelId { get; init; }
        public uint InstanceId { get; init; }

        /// <param name="type">Which type of parent this modelId refers to</param>
        /// <param name="modelId">the model id of the instance we want to access</param>
        /// <param name="instanceId">the instance id of the instance we want to access</param>
        public RendererInstanceId(uint modelId, uint instanceId, SceneEntityType type = SceneEntityType.GEOMETRY)
        {
            Type = type;
            ModelId = modelId;
            InstanceId = instanceId;
        }

        /// <param name="type">Which type of parent this modelId refers to</param>
        /// <param name="modelId">the model id of the instance we want to access</param>
        /// <param name="instanceId">the instance id of the instance we want to access</param>
        public RendererInstanceId(int modelId, int instanceId, SceneEntityType type = SceneEntityType.GEOMETRY)
        {
            Type = type;
            ModelId = (uint)modelId;
            InstanceId = (uint)instanceId;
        }

        #region Equality
        public override bool Equals(object? obj)
        {
            if (obj is RendererInstanceId other)
                return this == other;

            return false;
        }

        public static bool operator ==(RendererInstanceId left, RendererInstanceId right)
        {
            return left.ModelId == right.ModelId &&
                   left.InstanceId == right.InstanceId &&
                   left.Type == right.Type;
        }

        public static bool operator !=(RendererInstanceId left, RendererInstanceId right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as ==, so equal ids always hash equally.
            return ModelId.GetHashCode() ^ InstanceId.GetHashCode() ^ Type.GetHashCode();
        }
        #endregion

        #region Implicit conversion operator
        /// <summary>
        /// Drops Type, so a placeholder and a static model instance with the same ids map to the
        /// same ModelEntityId.
        /// </summary>
        public static implicit operator ModelEntityId(RendererInstanceId rendererInstanceId)
        {
            return new(rendererInstanceId.ModelId, rendererInstanceId.InstanceId);
        }
        #endregion
    }
}
