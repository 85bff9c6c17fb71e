/*
 * Immutable 64-bit object identifier whose sign says where the object lives from this process's
 * view: positive is local, negative is remote, and zero is null.
 */
namespace Eltador.Remote
{
    using System;

    public readonly struct ObjectId : IEquatable<ObjectId>
    {
        public ObjectId(long value) => Value = value;

        public long Value { get; }
        
        public static ObjectId Null => new ObjectId(0);

        public bool IsNull => Value == 0;

        public bool IsLocal => Value > 0;
        
        public bool IsRemote => Value < 0;

        /// <summary>
        /// Negates an id read from the peer, so the peer's local id 7 becomes remote -7 here, while
        /// a null id of 0 stays 0.
        /// </summary>
        public static ObjectId WrittenByOtherProcess(long value) => new ObjectId(-value);

        public override string ToString()
        {
            if (Value == 0L)
                return "null";
            return Value > 0
                ? $"local #{Value}"
                : $"remote #{Value}";
        }

        public bool Equals(ObjectId other) => Value == other.Value;

        public override bool Equals(object? obj) => obj is ObjectId other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();
    }
}
