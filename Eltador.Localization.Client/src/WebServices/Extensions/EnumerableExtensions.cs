namespace Eltador.WebServices.Extensions;

public static class EnumerableExtensions
{
    /// <summary>
    /// The sequence itself when it already is a collection, else its items in a new list.
    /// </summary>
    public static ICollection<T> AsCollection<T>(this IEnumerable<T> source)
    {
        return source as ICollection<T> ?? source?.ToList();
    }

    /// <summary>
    /// Runs <paramref name="action"/> for every item, at most <paramref name="batchSize"/> at a time, and keys the
    /// results by <paramref name="keySelector"/>.
    /// </summary>
    public static async Task<Dictionary<TKey, TResult>> BatchAsync<TSource, TKey, TResult>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, CancellationToken, Task<TResult>> action,
        int batchSize,
        CancellationToken cancellationToken = default)
    {
        var results = new Dictionary<TKey, TResult>();
        foreach (var batch in source.Chunk(batchSize))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var values = await Task.WhenAll(batch.Select(item => action(item, cancellationToken))).ConfigureAwait(false);
            for (var i = 0; i < batch.Length; i++)
            {
                results[keySelector(batch[i])] = values[i];
            }
        }

        return results;
    }
}
