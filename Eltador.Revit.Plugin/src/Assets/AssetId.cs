using System;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.Assets
{
    /// <summary>
    /// Value identity of an exported asset: two ids are equal only if both the parent export id and
    /// the unique id match.
    /// </summary>
    public struct AssetId : IEquatable<AssetId>
    {
        /// <summary>
        /// This id class was started with non-instanced references in mind.
        /// In the case of non-instanced references there is a (theoretically) unique entity per element instance.
        /// For these references the id can just be (ElementId: "1234").
        /// For the instance containing linked references the unique entity is (LinkedModelPath: "My File.rvt", ElementId: "5671").
        ///
        /// However during geometry optimization many previously individual entities can be merged into one, e.g. three walls are merged into one mesh.
        /// Now one "unique entity" might reference multiple elements.
        /// Therefore we need an additional element id component which represents all of the used elements (we just use the id of the first in the set.
        /// Since this is basically random, I found no better way to represent possibility of merging).
        /// In non-instanced mode this is also true, but since we do not optimize there, the ids will always line up correctly.
        /// </summary>
        public ExportId ParentExportId { get; }

        /// <summary>
        /// This value is empty (e.g. <see cref="Guid.Empty"/>) for plain ids, but contains a Guid for game engine specific materials.
        /// </summary>
        public Guid UniqueId { get; }

        /// <summary>
        /// Leaving uniqueId at its default gives a plain id with Guid.Empty as its unique part.
        /// </summary>
        public AssetId(ExportId parentExportId, Guid uniqueId = default)
        {
            ParentExportId = parentExportId;
            UniqueId = uniqueId;
        }

        public bool Equals(AssetId other)
        {
            return ParentExportId.Equals(other.ParentExportId) && UniqueId.Equals(other.UniqueId);
        }

        public override bool Equals(object obj)
        {
            return obj is AssetId id && Equals(id);
        }

        public override int GetHashCode()
        {
            // Multiplying by the odd number 397 before the XOR spreads the parent hash so that
            // swapping the two parts does not usually give the same hash.
            return ParentExportId.GetHashCode() * 397 ^ UniqueId.GetHashCode();
        }

        public static bool operator==(AssetId left, AssetId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(AssetId left, AssetId right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // Plain ids print without the bracketed Guid, for example "AssetId 1234".
            return $"AssetId {ParentExportId}{(UniqueId == Guid.Empty ? "" : $" ({UniqueId})")}";
        }
    }
}
