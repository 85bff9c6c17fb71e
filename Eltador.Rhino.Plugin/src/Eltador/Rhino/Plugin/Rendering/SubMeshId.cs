/*
 * Value-type key pairing a mesh Guid with an integer index; equality and hashing use both fields,
 * so it can identify one sub-mesh in dictionaries and sets.
 */
using System;

namespace Eltador.Rhino.Plugin.Rendering {
	public readonly struct SubMeshId :
		IEquatable< SubMeshId > {
		public Guid MeshId { get; }
		public int  MeshIndex { get; }

		public SubMeshId(Guid meshId, int meshIndex) {
			MeshId    = meshId;
			MeshIndex = meshIndex;
		}

		public override string ToString() {
			return string.Format("SubMeshId {0} {1}", MeshId, MeshIndex);
		}

		public bool Equals(SubMeshId other) {
			return MeshId.Equals(other.MeshId) && MeshIndex == other.MeshIndex;
		}

		public override bool Equals(object obj) {
			if(obj is SubMeshId id) {
				return Equals(id);
			}

			return false;
		}

		public override int GetHashCode() {
			// Multiplication binds before XOR, so the Guid hash is scaled by 397 and then mixed
			// with the index.
			return MeshId.GetHashCode() * 397 ^ MeshIndex;
		}
	}
}
