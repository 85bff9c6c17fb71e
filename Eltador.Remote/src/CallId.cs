/*
 * Immutable 32-bit call identifier compared by value. The value itself serves as the hash code,
 * and it prints as "#" followed by the value.
 */
namespace Eltador.Remote
{
    using System;

    public readonly struct CallId : IEquatable<CallId>
    {
        public CallId(int value) => Value = value;

        public int Value { get; }
        
        public bool Equals(CallId other) => Value == other.Value;
        
        public override bool Equals(object? obj) =>
            obj is CallId other && Equals(other);
        
        public override int GetHashCode() => Value;
        
        public override string ToString() => $"#{Value}";
    }
}
