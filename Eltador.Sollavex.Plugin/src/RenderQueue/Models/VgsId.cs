using System.Linq;
using GlmSharp;
using System;
using Eltador.Localization;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Sollavex GUID wrapper.
    /// </summary>
    /// <remarks>Internally used by Sollavex.</remarks>
    /// <remarks>As Sollavex' GUID are created from two Int64.</remarks>
    /// <remarks>We can use the convert it easily to a Guid.</remarks>
    public readonly struct VgsId : IEquatable<VgsId>
    {
        /// <summary>
        /// Packs the two Int64 values into 16 bytes in the machine's byte order, lhs first, so the
        /// same pair always yields the same Guid on a given platform.
        /// </summary>
        public VgsId(long lhs, long rhs) : this(new Guid(BitConverter.GetBytes(lhs).Concat(BitConverter.GetBytes(rhs)).ToArray()))
        {
        }

        /// <summary>
        /// Wraps an existing Guid unchanged, so a VgsId built from a pair and one built from the
        /// resulting Guid compare equal.
        /// </summary>
        public VgsId(Guid guid)
        {
            Value = guid;
        }

        public readonly Guid Value;

        /// <summary>
        /// Equality and hashing defer to the Guid alone, so VgsId can serve as a dictionary key.
        /// </summary>
        public bool Equals(VgsId other)
        {
            return Value.Equals(other.Value);
        }

        public override bool Equals(object obj)
        {
            return obj is VgsId id && Equals(id);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(VgsId left, VgsId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(VgsId left, VgsId right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
