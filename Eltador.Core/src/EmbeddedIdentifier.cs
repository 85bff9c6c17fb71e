/*
 * A value-equality key pairing a CAD document with a Guid. Two identifiers are equal when they
 * hold the same document reference and the same id.
 */
using System;
using JetBrains.Annotations;

namespace Eltador
{
    public sealed class EmbeddedIdentifier : IEquatable<EmbeddedIdentifier>
    {
        public EmbeddedIdentifier([NotNull]Eltador.Cad.Documents.ICadDocument document, Guid id)
        {
            Document = document;
            Id = id;
        }

        [NotNull]
        public Eltador.Cad.Documents.ICadDocument Document { get; }

        public Guid Id { get; }

        public bool Equals(EmbeddedIdentifier other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Document is interface-typed, so == here compares references.
            return Document == other.Document && Id.Equals(other.Id);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is EmbeddedIdentifier other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // The document hash is multiplied by 397 and XORed with the id hash. For example,
                // hashes 10 and 3 give 3970 ^ 3 = 3969. The unchecked block lets the
                // multiplication wrap on overflow instead of throwing.
                return ((Document != null ? Document.GetHashCode() : 0) * 397) ^ Id.GetHashCode();
            }
        }

        public static bool operator ==(EmbeddedIdentifier left, EmbeddedIdentifier right)
        {
            // The static object.Equals returns true for two nulls and false when only one side is
            // null. Otherwise it calls the Equals override.
            return Equals(left, right);
        }

        public static bool operator !=(EmbeddedIdentifier left, EmbeddedIdentifier right)
        {
            return !Equals(left, right);
        }
    }
}
