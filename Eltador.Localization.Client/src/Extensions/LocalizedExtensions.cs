/*
 * Provides emptiness checks and fallback filling for localized values, and converts between text
 * responses, LocalizedString and LocalizedCollection. A LocalizedCollection maps each culture to
 * items, where each item has a reference guid and its terms keyed by term guid. The conversions
 * build new objects, turning that culture-first nesting into lookups keyed by reference and term
 * guid. The exception is WithFallback, which changes and returns the instance passed in.
 */
using System.Globalization;
using Eltador.Localization.Dto;
using Eltador.Localization.Dto.Texts;

namespace Eltador.Localization.Extensions;

public static class LocalizedExtensions
{
    /// <summary>
    /// A null instance counts as empty.
    /// </summary>
    public static bool IsEmpty<T>(this Localized<T>? localized)
    {
        return localized is null || localized.Translations.Count == 0;
    }

    public static bool IsNotEmpty<T>(this Localized<T>? localized)
    {
        return localized is not null && localized.Translations.Count != 0;
    }

    public static bool HasDefault<T>(this Localized<T>? localized)
    {
        return localized is not null && localized.Translations.ContainsKey(Languages.DefaultCulture);
    }

    /// <summary>
    /// The same check for a plain dictionary; it has no this parameter, so it is called as a static
    /// method.
    /// </summary>
    public static bool HasDefault<T>(IDictionary<CultureInfo, T>? localized)
    {
        return localized is not null && localized.ContainsKey(Languages.DefaultCulture);
    }

    /// <summary>
    /// Changes the instance in place and returns that same instance. Cultures that already have a
    /// value keep it. For example, with {en: "Hi", de: "Hallo"}, languages [en, de, fr] and
    /// fallback en, only fr is added, with "Hi".
    /// </summary>
    public static LocalizedString WithFallback(this LocalizedString localized,
        IEnumerable<CultureInfo> languages,
        CultureInfo? fallbackLanguage = null)
    {
        fallbackLanguage ??= Languages.DefaultCulture;

        // If the fallback culture has no value, nothing can be copied, so the input is returned
        // unchanged.
        if (!localized.Translations.TryGetValue(fallbackLanguage, out var fallbackValue))
        {
            return localized;
        }

        foreach (var language in languages)
        {
            if (!localized.Translations.ContainsKey(language))
            {
                localized.SetTranslation(language, fallbackValue);
            }
        }

        return localized;
    }

    public static LocalizedString ToLocalizedString(this TextResponse response)
    {
        var translations = new LocalizedString();
        translations.AddTranslation(response.IsoCode, response.Text);
        return translations;
    }

    public static LocalizedString ToLocalizedString(this IEnumerable<TextResponse> responses)
    {
        var translations = new LocalizedString();
        foreach (var response in responses)
        {
            // SetTranslation instead of AddTranslation, so when a culture repeats, the last
            // response wins instead of throwing.
            translations.SetTranslation(response.IsoCode, response.Text);
        }
        return translations;
    }

    public static LocalizedCollection ToLocalizedCollection(this IEnumerable<TextResponse> responses)
    {
        var translations = new LocalizedCollection();
        // GroupBy yields each culture once, so the AddTranslation below cannot hit an existing
        // culture.
        foreach (var language in responses.GroupBy(t => t.IsoCode))
        {
            var items = new List<LocalizedCollectionItem>();
            foreach (var reference in language.GroupBy(t => t.ReferenceGuid))
            {
                var item = new LocalizedCollectionItem
                {
                    ReferenceGuid = reference.Key,
                    Terms = reference.ToDictionary(t => t.TermGuid, t => new LocalizedText
                    {
                        Text = t.Text,
                        CreatedAt = t.CreatedAt,
                        ModifiedAt = t.ModifiedAt
                    })
                };
                items.Add(item);
            }
            translations.AddTranslation(language.Key, items);
        }
        return translations;
    }

    /// <summary>
    /// Turns the culture-first nesting around: each (term guid, reference guid) pair gets one
    /// LocalizedString that gathers its text from every culture. Note the tuple order: term first,
    /// then reference.
    /// </summary>
    public static IReadOnlyDictionary<(Guid, Guid), LocalizedString> ToLocalizedStrings(this LocalizedCollection localizedCollection)
    {
        var groupedByTermAndReferenceGuid = new Dictionary<(Guid termGuid, Guid referenceGuid), LocalizedString>();
        foreach (var translations in localizedCollection.Translations)
        {
            var isoCode = translations.Key;
            foreach (var item in translations.Value)
            {
                var referenceGuid = item.ReferenceGuid;
                foreach (var term in item.Terms)
                {
                    var termGuid = term.Key;
                    var text = term.Value.Text;
                    var termAndReferenceGuid = (termGuid, referenceGuid);

                    if (!groupedByTermAndReferenceGuid.TryGetValue(termAndReferenceGuid, out var translation))
                    {
                        translation = new LocalizedString();
                        groupedByTermAndReferenceGuid.Add(termAndReferenceGuid, translation);
                    }

                    translation.SetTranslation(isoCode, text);
                }
            }
        }

        return groupedByTermAndReferenceGuid;
    }

    /// <summary>
    /// Splits the collection into pages of at most pageSize distinct reference guids, keeping every
    /// culture of a reference on the page where that reference first appeared. Example with
    /// pageSize 2: en holds A, B, C and de holds A, C. Page 1 gets A and B, and page 2 gets C. The
    /// de entries for A and C then join pages 1 and 2. With pageSize 0 or less, each reference gets
    /// a page of its own.
    /// </summary>
    public static IReadOnlyCollection<LocalizedCollection> ToPages(this LocalizedCollection localizedCollection, int pageSize)
    {
        var collections = new List<LocalizedCollection>();
        var references = new Dictionary<Guid, LocalizedCollection>();

        // Starting at pageSize makes the first new reference open the first page. An empty
        // collection yields no pages.
        var counter = pageSize;
        foreach (var translations in localizedCollection.Translations)
        {
            var isoCode = translations.Key;
            foreach (var item in translations.Value)
            {
                var referenceGuid = item.ReferenceGuid;

                if (!references.TryGetValue(referenceGuid, out var reference))
                {
                    if (counter >= pageSize)
                    {
                        collections.Add(new LocalizedCollection());
                        counter = 0;
                    }

                    reference = collections[collections.Count - 1];
                    references.Add(referenceGuid, reference);
                    counter++;
                }

                // Runs for every culture of a reference, not only the first, so the page gathers
                // all its cultures.
                reference.SetTranslation(isoCode, referenceGuid, item.Terms);
            }
        }

        return collections;
    }

    /// <summary>
    /// Returns an empty LocalizedString when no culture has the term for that reference. If one
    /// culture lists the reference more than once, the last match wins.
    /// </summary>
    public static LocalizedString GetTranslations(this LocalizedCollection localizedCollection,
        Guid referenceGuid,
        Guid termGuid)
    {
        var translations = new LocalizedString();

        foreach (var isoCodeToItems in localizedCollection.Translations)
        {
            foreach (var item in isoCodeToItems.Value)
            {
                if (item.ReferenceGuid == referenceGuid && item.Terms.TryGetValue(termGuid, out var value))
                {
                    translations.SetTranslation(isoCodeToItems.Key, value.Text);
                }
            }
        }

        return translations;
    }

    public static IReadOnlyDictionary<Guid, LocalizedString> GetTranslations(this LocalizedCollection localizedCollection,
        IEnumerable<Guid> referenceGuids,
        Guid termGuid)
    {
        var translations = new Dictionary<Guid, LocalizedString>();

        var filteredReferences = new HashSet<Guid>(referenceGuids);

        foreach (var isoCodeToItems in localizedCollection.Translations)
        {
            foreach (var item in isoCodeToItems.Value)
            {
                if (!filteredReferences.Contains(item.ReferenceGuid))
                {
                    continue;
                }

                // Any listed reference found in the collection gets an entry, even if none of its
                // items has the term, so callers can get an empty LocalizedString. Listed
                // references absent from the collection get no entry at all.
                if (!translations.TryGetValue(item.ReferenceGuid, out var newLocalized))
                {
                    newLocalized = new LocalizedString();
                    translations.Add(item.ReferenceGuid, newLocalized);
                }

                if (item.Terms.TryGetValue(termGuid, out var value))
                {
                    newLocalized.SetTranslation(isoCodeToItems.Key, value.Text);
                }
            }
        }

        return translations;
    }

    /// <summary>
    /// Gives every term of one reference, keyed by term guid, each with its text per culture.
    /// </summary>
    public static IReadOnlyDictionary<Guid, LocalizedString> GetTranslations(this LocalizedCollection localizedCollection,
        Guid referenceGuid)
    {
        var result = new Dictionary<Guid, LocalizedString>();
        foreach (var isoCodeToItems in localizedCollection.Translations)
        {
            foreach (var item in isoCodeToItems.Value)
            {
                if (item.ReferenceGuid != referenceGuid)
                {
                    continue;
                }

                foreach (var term in item.Terms)
                {
                    if (!result.TryGetValue(term.Key, out var localized))
                    {
                        localized = new LocalizedString();
                        result.Add(term.Key, localized);
                    }

                    localized.SetTranslation(isoCodeToItems.Key, term.Value.Text);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Nests the result as reference guid, then term guid, then LocalizedString. The entries are
    /// created inside the term loop, so a reference whose items have no terms does not appear.
    /// </summary>
    public static IReadOnlyDictionary<Guid, IReadOnlyDictionary<Guid, LocalizedString>> GetTranslations(this LocalizedCollection localizedCollection)
    {
        var dictionary = new Dictionary<Guid, Dictionary<Guid, LocalizedString>>();
        foreach (var isoCodeToItems in localizedCollection.Translations)
        {
            foreach (var item in isoCodeToItems.Value)
            {
                var referenceGuid = item.ReferenceGuid;

                foreach (var term in item.Terms)
                {
                    if (!dictionary.TryGetValue(referenceGuid, out var terms))
                    {
                        terms = new();
                        dictionary.Add(referenceGuid, terms);
                    }

                    if (!terms.TryGetValue(term.Key, out var localized))
                    {
                        localized = new LocalizedString();
                        terms.Add(term.Key, localized);
                    }

                    localized.SetTranslation(isoCodeToItems.Key, term.Value.Text);
                }
            }
        }

        // Copies the outer dictionary so that each inner dictionary takes the read-only interface
        // type the signature requires.
        return dictionary.ToDictionary(kv => kv.Key, kv => (IReadOnlyDictionary<Guid, LocalizedString>)kv.Value);
    }
}
