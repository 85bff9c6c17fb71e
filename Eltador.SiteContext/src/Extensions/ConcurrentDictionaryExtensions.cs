/*
 * Appends values to the array kept under a key, adding the key when it is absent; each update
 * builds a new array rather than growing the old one.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace Eltador.SiteContext.Extensions;

public static class ConcurrentDictionaryExtensions
{
    public static TValue[] CreateOrExtendArray<TKey, TValue>(
        this ConcurrentDictionary<TKey, TValue[]> dictionary,
        TKey key,
        params TValue[] values)
    {
        return dictionary.AddOrUpdate(key, _ => values,
            (_, existing) => existing.Concat(values).ToArray());
    }
}
