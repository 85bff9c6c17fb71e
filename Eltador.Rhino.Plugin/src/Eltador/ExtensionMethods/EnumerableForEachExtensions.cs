namespace Eltador.ExtensionMethods
{
    using System;
    using System.Collections.Generic;

    public static class EnumerableForEachExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> on each element in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
