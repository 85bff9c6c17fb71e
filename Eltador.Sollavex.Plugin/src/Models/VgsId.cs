/*
 * Holds a 128-bit identifier as two 64-bit halves, set directly or from a Guid's bytes, compared
 * by value on both halves and printed back as a Guid.
 */
using System;
using System.Linq;

namespace Eltador.Sollavex.Plugin.Models
{
    [Serializable]
    public struct VgsId : IEquatable<VgsId>
    {
        public readonly long lhs;
        public readonly long rhs;

        public VgsId(long lhs, long rhs)
        {
            this.lhs = lhs;
            this.rhs = rhs;
        }

        public VgsId(Guid guid)
        {
            var data = guid.ToByteArray();
            // Bytes 0–7 of the Guid's array become lhs and bytes 8–15 rhs, in machine byte order;
            // ToString writes them back in that same order, so new VgsId(g).ToString() equals
            // g.ToString().
            lhs = BitConverter.ToInt64(data, 0);
            rhs = BitConverter.ToInt64(data, 8);
        }

        public bool Equals(VgsId other)
        {
            return lhs == other.lhs && rhs == other.rhs;
        }

        public override bool Equals(object obj)
        {
            return obj is VgsId id && Equals(id);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR keeps swapped halves apart: (1,2) hashes to 399
            // but (2,1) to 795.
            return (lhs.GetHashCode() * 397) ^ rhs.GetHashCode();
        }

        public static bool operator ==(VgsId left, VgsId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(VgsId left, VgsId right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return new Guid(BitConverter.GetBytes(lhs).Concat(BitConverter.GetBytes(rhs)).ToArray()).ToString();
        }
    }
}
