using System.Diagnostics.CodeAnalysis;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Dictionary with sequence equality for performing unit tests.
/// </summary>
/// <typeparam name="TKey">Target type.</typeparam>
/// <typeparam name="TValue">Value type.</typeparam>
[Serializable]
public class SequenceEqualsDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    /// <inheritdoc/>
    public override bool Equals(object obj)
    {
        // Equal counts plus no pair of this missing from the other means the same pairs, with
        // values compared by Equals.
        return obj is SequenceEqualsDictionary<TKey, TValue> dictionary
            && Count == dictionary.Count
            && !this.Except(dictionary).Any();
    }

    /// <inheritdoc/>
    public override int GetHashCode()
    {
        // Equal dictionaries always share a Count, keeping the hash consistent with Equals.
        return this.Count; // not the best hash, but should be fine here
    }

    /// <inheritdoc />
    public SequenceEqualsDictionary()
        : base()
    {
    }

    /// <inheritdoc />
    public SequenceEqualsDictionary(IDictionary<TKey, TValue> dictionary)
        : base(dictionary)
    {
    }
}
