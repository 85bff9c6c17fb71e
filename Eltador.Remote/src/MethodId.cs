/*
 * Immutable 32-bit method identifier compared by value. The value itself serves as its hash code.
 */
namespace Eltador.Remote
{
    using System;

    public readonly struct MethodId : IEquatable<MethodId>
    {
        public MethodId(int value) => Value = value;

        public int Value { get; }

        /// <summary>
        /// Prints eight hex digits. For example, 255 becomes M0x000000FF and -1 becomes
        /// M0xFFFFFFFF.
        /// </summary>
        public override string ToString() => $"M0x{Value:X8}";

        public bool Equals(MethodId other) => Value == other.Value;

        public override bool Equals(object? obj) =>
            obj is MethodId other && Equals(other);

        public override int GetHashCode() => Value;
    }
}
