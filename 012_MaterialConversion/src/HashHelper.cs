// ReSharper disable once CheckNamespace
namespace MaterialConversion
{
    /// <summary>
    ///     Computes string hashes.
    /// </summary>
    internal sealed class HashHelper
    {
        /// <summary>
        ///     Computes the 32 bit FNV-1a hash of a string.
        /// </summary>
        /// <param name="text">The string to hash.</param>
        /// <returns>The hash, or 0 if <paramref name="text"/> is null.</returns>
        internal static uint ComputeHash(string text)
        {
            // A null string hashes to 0; an empty string returns the offset basis because the loop
            // never runs.
            uint hash = 0;
            if (text != null)
            {
                // FNV offset basis
                hash = 2166136261u;
                // Each UTF-16 code unit is hashed as one value, not as separate bytes, so
                // non-ASCII text hashes differently from byte-wise FNV-1a.
                foreach (var character in text)
                {
                    // FNV prime
                    hash = (character ^ hash) * 16777619u;
                }
            }
            // The multiplication wraps modulo 2^32 in the default unchecked context; for example,
            // "a" gives (0x61 ^ 2166136261) * 16777619 truncated to 32 bits.
            return hash;
        }
    }
}
