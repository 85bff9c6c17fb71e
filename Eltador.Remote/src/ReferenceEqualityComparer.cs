namespace Eltador.Remote
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Make Dictionary and other containers compare their keys by their
    /// reference rather than testing for actual equality.
    /// </summary>
    public class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        /// <summary>
        /// Compares by identity, so an overridden Equals or GetHashCode on keys has no effect.
        /// </summary>
        public bool Equals(T? x, T? y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
