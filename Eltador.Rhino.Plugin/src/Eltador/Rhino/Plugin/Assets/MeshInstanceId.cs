/*
 * Identifies a mesh instance by a numeric id and an optional parent Guid, with hand-written
 * equality so it works cheaply as a dictionary or set key.
 */
using System;

namespace Eltador.Rhino.Plugin.Assets
{
    public readonly struct MeshInstanceId : IEquatable<MeshInstanceId>
    {
        public uint Id { get; }

        public Guid ParentId { get; }

        public MeshInstanceId(uint meshInstanceId, Guid parentId)
        {
            Id = meshInstanceId;
            ParentId = parentId;
        }

        public MeshInstanceId(uint meshInstanceId)
        {
            Id = meshInstanceId;
            ParentId = Guid.Empty;
        }

        public override string ToString() => $"MeshInstanceId {Id} {ParentId}";

        #region Default equality comparison is abysmally slow!

        /// <summary>
        /// Only Id is compared and ParentId is ignored, so (5, A) equals (5, B); this matches
        /// GetHashCode, which also uses only Id.
        /// </summary>
        public bool Equals(MeshInstanceId other) => Id == other.Id;

        public override bool Equals(object obj)
        {
            if(obj is MeshInstanceId m)
                return Equals(m);

            return false;
        }

        /// <summary>
        /// unchecked wraps ids above int.MaxValue instead of throwing: 4294967295 becomes -1.
        /// </summary>
        public override int GetHashCode() => unchecked((int) Id);

        #endregion
    }
}
