/*
 * Immutable value-type handle that wraps a 64-bit allocation id. Two handles are equal exactly
 * when their ids match, and the id alone drives hashing and the == and != operators.
 */
namespace Eltador.Remote
{
    using System;

    public readonly struct AllocationHandle : IEquatable<AllocationHandle>
    {
        public AllocationHandle(long id) => Id = id;

        public long Id { get; }
        
        public bool Equals(AllocationHandle other) => Id == other.Id;

        public override bool Equals(object? obj) =>
            obj is AllocationHandle other && Equals(other);

        public override int GetHashCode() => Id.GetHashCode();
        
        public static bool operator ==(AllocationHandle left, AllocationHandle right) => left.Equals(right);
        
        public static bool operator !=(AllocationHandle left, AllocationHandle right) => !left.Equals(right);

        /// <summary>
        /// Formats the id with a leading hash sign, so an id of 42 prints as "#42".
        /// </summary>
        public override string ToString() => $"#{Id}";
    }
}
