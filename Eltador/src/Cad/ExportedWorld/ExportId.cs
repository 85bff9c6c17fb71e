/*
 * Value-type identifier that wraps an arbitrary object, with equality and hashing delegated to
 * that object. Two ids wrapping equal strings are therefore equal. The named ids wrap fixed
 * strings as reserved markers, and default(ExportId), exposed as Empty, wraps null.
 */
using Eltador.Cad;

using System;
using System.Collections.Generic;

namespace Eltador.Cad.ExportedWorld
{
    public struct ExportId : IEquatable<ExportId>
    {
        public static ExportId NoMaterial { get; } = new ExportId("NoMaterial");
        public static ExportId UseParentMaterial { get; } = new ExportId("UseParentMaterial");

        public static ExportId SpecialLightsContainer { get; } = new ExportId("Lights");
        public static ExportId SpecialRootDefinition { get; } = new ExportId("RootDefinition");
        public static ExportId SpecialRootInstance { get; } = new ExportId("RootInstance");

        public static ExportId Empty => empty;

        /// <summary>
        /// Nothing here rejects null, so an id built from null equals Empty.
        /// </summary>
        public ExportId(object id)
        {
            Id = id;
        }

        public object? Id { get; }
        /// <summary>
        /// False for Empty; every named marker has a value.
        /// </summary>
        public bool HasValue => Id != null;

        public static bool operator ==(ExportId left, ExportId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ExportId left, ExportId right)
        {
            return !(left == right);
        }

        public bool Equals(ExportId other)
        {
            return EqualityComparer<object?>.Default.Equals(Id, other.Id);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;

            return obj is ExportId id && Equals(id);
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0, which matches Equals treating two null ids as equal.
            return Id?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            // NO_ID appears only for ids that wrap nothing.
            return Id?.ToString() ?? "NO_ID";
        }

        private static readonly ExportId empty = default;
    }
}
