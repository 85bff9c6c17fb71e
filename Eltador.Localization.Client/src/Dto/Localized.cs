/*
 * Holds one value per culture, such as a text in several languages, in a dictionary keyed by
 * CultureInfo. The string overloads turn a culture name into a CultureInfo with
 * CultureInfo.GetCultureInfo and then follow the same path as the CultureInfo overloads. All reads
 * and writes go through the protected virtual GetItem, SetItem, AddItem and RemoveItem, so a
 * subclass that overrides them changes the indexer and every public accessor at once. Enumerating
 * yields the stored culture and value pairs.
 */
using System.Collections;
using System.Globalization;

namespace Eltador.Localization.Dto;

public abstract class Localized<TValue> : IEnumerable<KeyValuePair<CultureInfo, TValue>>
{
    /// <summary>
    /// Created empty or copied from the constructor input; it is not handed out except through
    /// read-only views.
    /// </summary>
    private readonly Dictionary<CultureInfo, TValue> _innerTranslations;

    protected Localized()
    {
        _innerTranslations = new Dictionary<CultureInfo, TValue>();
    }

    protected Localized(IEnumerable<KeyValuePair<CultureInfo, TValue>> values)
    {
        // ToDictionary throws if the input repeats a culture, so callers must pass unique
        // cultures.
        _innerTranslations = values.ToDictionary(v => v.Key, v => v.Value);
    }

    /// <summary>
    /// Returns the live dictionary typed as read-only, so later changes through this instance are
    /// visible through a reference taken earlier.
    /// </summary>
    public IReadOnlyDictionary<CultureInfo, TValue> Translations => _innerTranslations;

    public IEnumerable<CultureInfo> IsoCodes => CollectIsoCodes();

    public TValue? this[CultureInfo isoCode]
    {
        get => GetItem(isoCode);
        set => SetItem(isoCode, value);
    }

    public TValue? GetTranslation(CultureInfo isoCode)
    {
        return GetItem(isoCode);
    }

    public TValue? GetTranslation(string isoCode)
    {
        return GetItem(CultureInfo.GetCultureInfo(isoCode));
    }

    /// <summary>
    /// The fallback is looked up only when the first lookup yields null, either because the culture
    /// is missing or because null was stored for it.
    /// </summary>
    public TValue? GetTranslation(CultureInfo isoCode, CultureInfo fallbackIsoCode)
    {
        return GetTranslation(isoCode) ?? GetTranslation(fallbackIsoCode);
    }

    public TValue? GetTranslation(string isoCode, string fallbackIsoCode)
    {
        return GetTranslation(isoCode) ?? GetTranslation(fallbackIsoCode);
    }

    public void SetTranslation(CultureInfo isoCode, TValue value)
    {
        SetItem(isoCode, value);
    }

    public void SetTranslation(string isoCode, TValue value)
    {
        SetItem(CultureInfo.GetCultureInfo(isoCode), value);
    }

    public void AddTranslation(CultureInfo isoCode, TValue value)
    {
        AddItem(isoCode, value);
    }

    public void AddTranslation(string isoCode, TValue value)
    {
        AddItem(CultureInfo.GetCultureInfo(isoCode), value);
    }

    public bool RemoveTranslation(CultureInfo isoCode)
    {
        return RemoveItem(isoCode);
    }

    public bool RemoveTranslation(string isoCode)
    {
        return RemoveItem(CultureInfo.GetCultureInfo(isoCode));
    }

    public virtual void Clear()
    {
        _innerTranslations.Clear();
    }

    public IEnumerator<KeyValuePair<CultureInfo, TValue>> GetEnumerator()
    {
        return _innerTranslations.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public abstract void ApplyTo(Localized<TValue> target);

    public abstract Localized<TValue> Clone();

    protected virtual IEnumerable<CultureInfo> CollectIsoCodes()
    {
        return _innerTranslations.Keys;
    }

    /// <summary>
    /// A missing culture yields default instead of throwing.
    /// </summary>
    protected virtual TValue? GetItem(CultureInfo isoCode)
    {
        return _innerTranslations.TryGetValue(isoCode, out var translation) ? translation : default;
    }

    /// <summary>
    /// Overwrites any value already stored for the culture, unlike AddItem.
    /// </summary>
    protected virtual void SetItem(CultureInfo isoCode, TValue value)
    {
        _innerTranslations[isoCode] = value;
    }

    protected virtual void AddItem(CultureInfo isoCode, TValue value)
    {
        // Adding a culture twice throws, so a second value for it must go through SetTranslation.
        if (_innerTranslations.ContainsKey(isoCode))
        {
            throw new ArgumentException($"An item with reference guid {isoCode} already exists.", nameof(isoCode));
        }

        _innerTranslations.Add(isoCode, value);
    }

    protected virtual bool RemoveItem(CultureInfo isoCode)
    {
        return _innerTranslations.Remove(isoCode);
    }
}
