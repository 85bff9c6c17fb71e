/*
 * Builds a dictionary by running the key and value selectors in parallel with PLINQ, then
 * collecting the pairs into one dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace Eltador.SiteContext.Extensions
{
    public static class EnumerableExtensions
    {
        public static Dictionary<TKey, TElement> ToDictionaryParallel<TSource, TKey, TElement>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector,
            Func<TSource, TElement> elementSelector,
            IEqualityComparer<TKey>? comparer = null)
        {
            // Without a comparer the default equality is used; a duplicate key makes ToDictionary
            // throw, as it does in the sequential form.
            return source
                .AsParallel()
                .Select(s => (key: keySelector(s), val: elementSelector(s)))
                .ToDictionary(t => t.key,
                    t => t.val,
                    comparer ?? EqualityComparer<TKey>.Default);
        }
    }
}
