/*
 * A 128-bit identifier held as two 64-bit halves. It is built either from the halves directly or
 * by splitting a Guid's 16 bytes, and compares by value over both halves.
 */
using System;

namespace Eltador.Sollavex.Plugin.Models
{
    [Serializable]
    public struct VgsId : IEquatable<VgsId> 
    {
        public VgsId(long lhs, long rhs) { this.lhs = lhs; this.rhs = rhs; }

        /// <summary>
        /// The first eight bytes of ToByteArray become lhs and the last eight become rhs.
        /// BitConverter reads them in the machine's byte order.
        /// </summary>
        public VgsId(Guid guid) { var bytes = guid.ToByteArray(); lhs = BitConverter.ToInt64(bytes, 0); rhs = BitConverter.ToInt64(bytes, 8); }

        public readonly long lhs;
        public readonly long rhs;

        public bool Equals(VgsId other)
        {
            return (lhs == other.lhs && rhs == other.rhs);
        }

        public override bool Equals(object obj)
        {
            if (obj is VgsId)
            {
                VgsId other = (VgsId)obj;
                return Equals(other);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Multiplying the first half's hash by 397 before the XOR stops swapped halves from
            // colliding. For example, (1,2) hashes to 397^2 = 399, while (2,1) hashes to 794^1 =
            // 795.
            return lhs.GetHashCode() * 397 ^ rhs.GetHashCode();
        }

        public static bool AreEqual(VgsId lhs, VgsId rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool AreDifferent(VgsId lhs, VgsId rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override string ToString()
        {
            return $"VgsId: {lhs}-{rhs}";
        }
    }
}
