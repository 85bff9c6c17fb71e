/*
 * Compares key-value pairs by key and value, each through its own comparer, and falls back to the
 * default equality comparer for either type when none is given.
 */
namespace Eltador.Comparer
{
    using System.Collections.Generic;

    public class KeyValuePairEqualityComparer<TKey, TValue> : IEqualityComparer<KeyValuePair<TKey, TValue>>
    {
        private readonly IEqualityComparer<TKey> _keyComparer;
        private readonly IEqualityComparer<TValue> _valueComparer;

        /// <summary>
        /// Each read creates a new instance with both default comparers instead of returning a
        /// shared one.
        /// </summary>
        public static IEqualityComparer<KeyValuePair<TKey, TValue>> Default => new KeyValuePairEqualityComparer<TKey, TValue>();

        public KeyValuePairEqualityComparer(IEqualityComparer<TKey> keyComparer = null, IEqualityComparer<TValue> valueComparer = null)
        {
            _keyComparer = keyComparer ?? EqualityComparer<TKey>.Default;
            _valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
        }

        public bool Equals(KeyValuePair<TKey, TValue> x, KeyValuePair<TKey, TValue> y)
        {
            return _keyComparer.Equals(x.Key, y.Key) && _valueComparer.Equals(x.Value, y.Value);
        }

        /// <summary>
        /// Multiplies the key hash by 397 and XORs in the value hash, so key hash 1 and value hash
        /// 2 give 397 ^ 2 = 399; equal pairs hash alike only if both comparers keep their hashes
        /// consistent with their Equals.
        /// </summary>
        public int GetHashCode(KeyValuePair<TKey, TValue> obj)
        {
            return (_keyComparer.GetHashCode(obj.Key) * 397) ^ _valueComparer.GetHashCode(obj.Value);
        }
    }
}
