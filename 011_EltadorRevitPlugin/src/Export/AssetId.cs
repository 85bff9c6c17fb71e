/*
 * Identifies an exported asset by the ExportId of the export item it belongs to, as an equatable
 * value type that can serve as a dictionary key.
 */
using System;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.Export
{
    public struct AssetId : IEquatable<AssetId>
    {
        public ExportId ParentExportId { get; }

        public AssetId(ExportId parentExportId)
        {
            ParentExportId = parentExportId;
        }

        /// <summary>
        /// Equality, hashing and the == and != operators all delegate to ParentExportId, so two
        /// AssetIds match exactly when their parent ids match.
        /// </summary>
        public bool Equals(AssetId other)
        {
            return ParentExportId.Equals(other.ParentExportId);
        }

        public override bool Equals(object obj)
        {
            return obj is AssetId myObj && Equals(myObj);
        }

        public override int GetHashCode()
        {
            return ParentExportId.GetHashCode();
        }

        public static bool operator ==(AssetId left, AssetId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(AssetId left, AssetId right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return $"AssetId {ParentExportId}";
        }
    }
}
