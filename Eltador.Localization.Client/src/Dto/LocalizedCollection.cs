/*
 * Stores texts per culture as a list of reference entries, each mapping term guids to
 * LocalizedText, on top of the Localized base class. The public
 * Get/Add/Set/Merge/RemoveTranslation overloads are thin wrappers: string iso codes become
 * CultureInfo through CultureInfo.GetCultureInfo, which throws for unknown names, and each call
 * then lands in a protected GetItem, EnsureItem, AddItem, SetItem, MergeItem or RemoveItem.
 * Lookups go three levels deep: culture, then a linear scan for the ReferenceGuid, then the Terms
 * dictionary. ApplyTo, Remap and Clone build fresh items and fresh LocalizedText objects.
 * ToLocalizedStrings turns the layout around, keyed by term and reference.
 */
using System.Globalization;
using Eltador.Localization.Converters;
using Newtonsoft.Json;

namespace Eltador.Localization.Dto
{
    /// <summary>
    /// JSON reading and writing goes through LocalizedConverter, typed for this class and its
    /// per-culture item list.
    /// </summary>
    [JsonConverter(typeof(LocalizedConverter<LocalizedCollection, ICollection<LocalizedCollectionItem>>))]
    public class LocalizedCollection : Localized<ICollection<LocalizedCollectionItem>>
    {
        public LocalizedCollection()
        {
        }

        /// <summary>
        /// Hands the culture-to-items pairs to the base constructor; no copying happens here.
        /// </summary>
        public LocalizedCollection(IEnumerable<KeyValuePair<CultureInfo, ICollection<LocalizedCollectionItem>>> values) :
            base(values)
        {
        }


        /// <summary>
        /// Recomputed on every enumeration; each reference guid is yielded once, even when it
        /// appears under several cultures.
        /// </summary>
        public IEnumerable<Guid> ReferenceGuids => CollectReferenceGuids();

        /// <summary>
        /// Recomputed on every enumeration; flattens the term keys of every item in every culture,
        /// with duplicates removed.
        /// </summary>
        public IEnumerable<Guid> TermGuids => CollectTermGuids();


        /// <summary>
        /// Returns null when the culture has no list or no entry in it has this reference guid.
        /// </summary>
        public LocalizedCollectionItem GetTranslation(CultureInfo isoCode, Guid referenceGuid)
        {
            return GetItem(isoCode, referenceGuid);
        }
        
        /// <summary>
        /// CultureInfo.GetCultureInfo throws for an unknown culture name before any lookup happens.
        /// </summary>
        public LocalizedCollectionItem GetTranslation(string isoCode, Guid referenceGuid)
        {
            return GetItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid);
        }

        /// <summary>
        /// Returns null when the culture, the reference entry or the term is missing.
        /// </summary>
        public LocalizedText GetTranslation(CultureInfo isoCode, Guid referenceGuid, Guid termGuid)
        {
            return GetItem(isoCode, referenceGuid, termGuid);
        }

        /// <summary>
        /// The predicate runs only over the items of the given culture; a missing culture gives
        /// null and the predicate is never called.
        /// </summary>
        public LocalizedCollectionItem GetTranslation(CultureInfo isoCode, Func<LocalizedCollectionItem, bool> conditionFunc)
        {
            ICollection<LocalizedCollectionItem>? items = GetItem(isoCode);
            return items?.FirstOrDefault(conditionFunc);
        }
        
        public LocalizedCollectionItem GetTranslation(string isoCode, Func<LocalizedCollectionItem, bool> conditionFunc)
        {
            return GetTranslation(CultureInfo.GetCultureInfo(isoCode), conditionFunc);
        }

        public IEnumerable<LocalizedCollectionItem> GetTranslations(string isoCode, Func<LocalizedCollectionItem, bool> conditionFunc)
        {
            return GetTranslations(CultureInfo.GetCultureInfo(isoCode), conditionFunc);
        }

        /// <summary>
        /// A missing culture yields an empty sequence instead of null, so callers can enumerate the
        /// result directly.
        /// </summary>
        public IEnumerable<LocalizedCollectionItem> GetTranslations(CultureInfo isoCode, Func<LocalizedCollectionItem, bool> conditionFunc)
        {
            ICollection<LocalizedCollectionItem>? items = GetItem(isoCode);
            return (items?.Where(conditionFunc)) ?? Enumerable.Empty<LocalizedCollectionItem>();
        }

        /// <summary>
        /// Throws ArgumentException if the culture already has an entry for this reference guid;
        /// the terms dictionary is stored as given.
        /// </summary>
        public void AddTranslation(CultureInfo isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            AddItem(isoCode, referenceGuid, terms);
        }

        public void AddTranslation(string isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            AddItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, terms);
        }

        /// <summary>
        /// Creates the culture list and the reference entry when they are missing, then throws
        /// ArgumentException if the term guid is already present.
        /// </summary>
        public void AddTranslation(CultureInfo isoCode, Guid referenceGuid, Guid termGuid, LocalizedText text)
        {
            AddItem(isoCode, referenceGuid, termGuid, text);
        }

        public void AddTranslation(string isoCode, Guid referenceGuid, Guid termGuid, LocalizedText text)
        {
            AddItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, termGuid, text);
        }

        /// <summary>
        /// Replaces the whole Terms dictionary of an existing entry, so terms absent from the
        /// argument are dropped; the caller's dictionary object becomes the entry's Terms.
        /// </summary>
        public void SetTranslation(CultureInfo isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            SetItem(isoCode, referenceGuid, terms);
        }

        public void SetTranslation(string isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            SetItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, terms);
        }
        /// <summary>
        /// Creates the culture and reference entry when needed and overwrites any text already
        /// stored under the term guid.
        /// </summary>
        public void SetTranslation(CultureInfo isoCode, Guid referenceGuid, Guid termGuid, LocalizedText text)
        {
            SetItem(isoCode, referenceGuid, termGuid, text);
        }

        public void SetTranslation(string isoCode, Guid referenceGuid, Guid termGuid, LocalizedText text)
        {
            SetItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, termGuid, text);
        }

        /// <summary>
        /// Each culture's items go through MergeItem, which merges them one reference entry at a
        /// time.
        /// </summary>
        public void MergeTranslation(IEnumerable<KeyValuePair<CultureInfo, ICollection<LocalizedCollectionItem>>> values)
        {
            foreach (KeyValuePair<CultureInfo,ICollection<LocalizedCollectionItem>> value in values)
            {
                MergeTranslation(value.Key, value.Value);
            }
        }

        public void MergeTranslation(string isoCode, ICollection<LocalizedCollectionItem> value)
        {
            MergeItem(CultureInfo.GetCultureInfo(isoCode), value);
        }

        /// <summary>
        /// Unlike SetTranslation, existing terms are kept and only the keys in the incoming items
        /// are overwritten.
        /// </summary>
        public void MergeTranslation(CultureInfo isoCode, ICollection<LocalizedCollectionItem> value)
        {
            MergeItem(isoCode, value);
        }

        public void MergeTranslation(string isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            MergeItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, terms);
        }

        /// <summary>
        /// Keeps terms not named in the argument. Example: an entry holding T1 and T2, merged with
        /// {T2, T3}, ends with T1 plus the incoming T2 and T3.
        /// </summary>
        public void MergeTranslation(CultureInfo isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            MergeItem(isoCode, referenceGuid, terms);
        }

        public void MergeTranslation(string isoCode, Guid referenceGuid, Guid termGuid, LocalizedText text)
        {
            MergeItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, termGuid, text);
        }

        public void MergeTranslation(CultureInfo isoCode, Guid referenceGuid, Guid termGuid, LocalizedText text)
        {
            MergeItem(isoCode, referenceGuid, termGuid, text);
        }

        /// <summary>
        /// Returns false when the culture or the reference entry is missing.
        /// </summary>
        public bool RemoveTranslation(string isoCode, Guid referenceGuid)
        {
            return RemoveItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid);
        }

        public bool RemoveTranslation(CultureInfo isoCode, Guid referenceGuid)
        {
            return RemoveItem(isoCode, referenceGuid);
        }

        public bool RemoveTranslation(string isoCode, Guid referenceGuid, Guid termGuid)
        {
            return RemoveItem(CultureInfo.GetCultureInfo(isoCode), referenceGuid, termGuid);
        }

        /// <summary>
        /// Removes only the term; the reference entry stays in the list even when this was its last
        /// term.
        /// </summary>
        public bool RemoveTranslation(CultureInfo isoCode, Guid referenceGuid, Guid termGuid)
        {
            return RemoveItem(isoCode, referenceGuid, termGuid);
        }
        
        /// <summary>
        /// Merges this collection into the target. Missing cultures and reference entries are
        /// created, and each term is written as a new LocalizedText, so the target shares no text
        /// objects with the source. Terms and entries that exist only in the target are left
        /// untouched.
        /// </summary>
        public override void ApplyTo(Localized<ICollection<LocalizedCollectionItem>> target)
        {
            foreach (KeyValuePair<CultureInfo, ICollection<LocalizedCollectionItem>> translation in Translations)
            {
                // A fresh list is attached to the target before it is filled, so the items added
                // below end up under that culture.
                ICollection<LocalizedCollectionItem>? items = target.GetTranslation(translation.Key);
                if (items == null)
                {
                    items = new List<LocalizedCollectionItem>();
                    target.SetTranslation(translation.Key, items);
                }

                foreach (LocalizedCollectionItem item in translation.Value)
                {
                    // Matches by ReferenceGuid with a linear scan; only the first match receives
                    // the terms.
                    LocalizedCollectionItem? targetItem = items.FirstOrDefault(i => i.ReferenceGuid == item.ReferenceGuid);
                    if (targetItem == null)
                    {
                        targetItem = new LocalizedCollectionItem
                        {
                            ReferenceGuid = item.ReferenceGuid,
                            Terms = new Dictionary<Guid, LocalizedText>()
                        };
                        items.Add(targetItem);
                    }
                    
                    foreach (KeyValuePair<Guid, LocalizedText> keyValuePair in item.Terms)
                    {
                        // Copies Text and both timestamps field by field; assigning through the
                        // indexer lets a term already in the target be overwritten instead of
                        // throwing.
                        LocalizedText text = new LocalizedText()
                        {
                            Text = keyValuePair.Value.Text,
                            CreatedAt = keyValuePair.Value.CreatedAt,
                            ModifiedAt = keyValuePair.Value.ModifiedAt
                        };

                        targetItem.Terms[keyValuePair.Key] = text;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a deep copy in which reference and term guids are renamed through the given
        /// maps; a null map keeps those guids unchanged. Lookups use the map indexer, so every guid
        /// present must have a key in a non-null map. Example: with termGuidMap {A→X}, an item
        /// holding terms A and B fails on B. Because Terms.Add is used, two source terms that map
        /// to the same target guid throw.
        /// </summary>
        public LocalizedCollection Remap(IReadOnlyDictionary<Guid, Guid>? referenceGuidMap = null, IReadOnlyDictionary<Guid, Guid>? termGuidMap = null)
        {
            LocalizedCollection result = new LocalizedCollection();
            
            foreach (KeyValuePair<CultureInfo, ICollection<LocalizedCollectionItem>> translation in Translations)
            {
                List<LocalizedCollectionItem> items = new List<LocalizedCollectionItem>();
                foreach (LocalizedCollectionItem item in translation.Value)
                {
                    // Reference guids are remapped per item, so two entries mapped to the same
                    // guid become two separate entries under that culture.
                    LocalizedCollectionItem targetItem = new LocalizedCollectionItem()
                    {
                        ReferenceGuid = referenceGuidMap != null ? referenceGuidMap[item.ReferenceGuid] : item.ReferenceGuid,
                        Terms = new Dictionary<Guid, LocalizedText>()
                    };

                    foreach (KeyValuePair<Guid, LocalizedText> keyValuePair in item.Terms)
                    {
                        LocalizedText text = new LocalizedText
                        {
                            Text = keyValuePair.Value.Text,
                            CreatedAt = keyValuePair.Value.CreatedAt,
                            ModifiedAt = keyValuePair.Value.ModifiedAt
                        };

                        Guid termGuid = termGuidMap != null ? termGuidMap[keyValuePair.Key] : keyValuePair.Key;
                        targetItem.Terms.Add(termGuid, text);
                    }
                    items.Add(targetItem);
                }

                result.AddTranslation(translation.Key, items);
            }

            return result;
        }

        /// <summary>
        /// Deep copy: new lists, new items, new Terms dictionaries and new LocalizedText objects,
        /// so changes to the clone do not reach this instance. The CultureInfo keys themselves are
        /// reused.
        /// </summary>
        public override Localized<ICollection<LocalizedCollectionItem>> Clone()
        {
            LocalizedCollection result = new LocalizedCollection();
            
            foreach (KeyValuePair<CultureInfo, ICollection<LocalizedCollectionItem>> translation in Translations)
            {
                List<LocalizedCollectionItem> items = new List<LocalizedCollectionItem>();
                foreach (LocalizedCollectionItem item in translation.Value)
                {
                    LocalizedCollectionItem targetItem = new LocalizedCollectionItem()
                    {
                        ReferenceGuid = item.ReferenceGuid,
                        Terms = new Dictionary<Guid, LocalizedText>()
                    };

                    foreach (KeyValuePair<Guid, LocalizedText> keyValuePair in item.Terms)
                    {
                        LocalizedText text = new LocalizedText
                        {
                            Text = keyValuePair.Value.Text,
                            CreatedAt = keyValuePair.Value.CreatedAt,
                            ModifiedAt = keyValuePair.Value.ModifiedAt
                        };
                        targetItem.Terms.Add(keyValuePair.Key, text);
                    }
                    items.Add(targetItem);
                }

                result.AddTranslation(translation.Key, items);
            }

            return result;
        }
        
        /// <summary>
        /// Groups texts by (term, reference) pair across cultures. Example: en has reference R1
        /// with T1 = "Hi" and de has R1 with T1 = "Hallo"; the result holds one key (T1, R1) whose
        /// LocalizedString maps en to "Hi" and de to "Hallo". Only Text is carried over; timestamps
        /// are dropped.
        /// </summary>
        public Dictionary<(Guid TermGuid, Guid ReferenceGuid), LocalizedString> ToLocalizedStrings()
        {
            Dictionary<(Guid TermGuid, Guid ReferenceGuid), LocalizedString> result = new();

            foreach (KeyValuePair<CultureInfo, ICollection<LocalizedCollectionItem>> translation in Translations)
            {
                CultureInfo cultureInfo = translation.Key;
                foreach (LocalizedCollectionItem item in translation.Value)
                {
                    Guid group = item.ReferenceGuid;
                    foreach (KeyValuePair<Guid, LocalizedText> keyValuePair in item.Terms)
                    {
                        Guid termGuid = keyValuePair.Key;
                        string text = keyValuePair.Value.Text;
                        
                        (Guid TermGuid, Guid ReferenceGuid) key = new(termGuid, group);
                        // The first culture seen for a pair creates its LocalizedString; later
                        // cultures add to that same instance.
                        if (!result.TryGetValue(key, out LocalizedString? localizedString))
                        {
                            localizedString = new LocalizedString();
                            result.Add(key, localizedString);
                        }

                        localizedString.SetTranslation(cultureInfo, text);
                    }
                }
            }

            return result;
        }

        
        /// <summary>
        /// Searches every culture; a reference guid is returned once even when several cultures
        /// hold the term for it.
        /// </summary>
        public virtual IEnumerable<Guid> GetReferenceGuidsByTerm(Guid termGuid)
        {
            return Translations.Values
                               .SelectMany(t => t)
                               .Where(t => t.Terms.ContainsKey(termGuid))
                               .Select(t => t.ReferenceGuid)
                               .Distinct();
        }

        
        protected virtual IEnumerable<Guid> CollectReferenceGuids()
        {
            return Translations.Values
                               .SelectMany(t => t)
                               .Select(t => t.ReferenceGuid)
                               .Distinct();
        }

        protected virtual IEnumerable<Guid> CollectTermGuids()
        {
            return Translations.Values
                               .SelectMany(t => t)
                               .SelectMany(t => t.Terms.Keys)
                               .Distinct();
        }


        /// <summary>
        /// Get-or-create for a culture's item list; a new empty list is registered through SetItem
        /// before it is returned.
        /// </summary>
        protected virtual ICollection<LocalizedCollectionItem> EnsureItem(CultureInfo isoCode)
        {
            ICollection<LocalizedCollectionItem>? result = GetItem(isoCode);
            if (result != null)
            {
                return result;
            }

            result = new List<LocalizedCollectionItem>();
            SetItem(isoCode, result);

            return result;
        }

        /// <summary>
        /// Each incoming item is routed back through the public MergeTranslation, so an override of
        /// the per-reference MergeItem also applies here.
        /// </summary>
        protected virtual void MergeItem(CultureInfo isoCode, ICollection<LocalizedCollectionItem> value)
        {
            foreach (LocalizedCollectionItem localizedItem in value)
            {
                MergeTranslation(isoCode, localizedItem.ReferenceGuid, localizedItem.Terms);
            }
        }
        
        /// <summary>
        /// Linear scan over the culture's list; if the same reference guid appeared twice, only the
        /// first entry would ever be found.
        /// </summary>
        protected virtual LocalizedCollectionItem? GetItem(CultureInfo isoCode, Guid referenceGuid)
        {
            ICollection<LocalizedCollectionItem>? items = GetItem(isoCode);
            if (items == null)
            {
                return null;
            }

            return items.FirstOrDefault(i => i.ReferenceGuid == referenceGuid);
        }

        /// <summary>
        /// Get-or-create for a reference entry. It may first create the culture list, then it
        /// appends an entry with an empty Terms dictionary when no entry matches.
        /// </summary>
        protected virtual LocalizedCollectionItem EnsureItem(CultureInfo isoCode, Guid referenceGuid)
        {
            ICollection<LocalizedCollectionItem> items = EnsureItem(isoCode);
            LocalizedCollectionItem? item = items.FirstOrDefault(i => i.ReferenceGuid == referenceGuid);
            if (item != null)
            {
                return item;
            }

            item = new LocalizedCollectionItem()
            {
                ReferenceGuid = referenceGuid,
                Terms = new Dictionary<Guid, LocalizedText>()
            };

            items.Add(item);
            return item;
        }

        /// <summary>
        /// Writes through the indexer, so incoming keys overwrite existing ones and other keys
        /// survive; the LocalizedText instances are stored without copying.
        /// </summary>
        protected virtual void MergeItem(CultureInfo isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            LocalizedCollectionItem item = EnsureItem(isoCode, referenceGuid);

            foreach (KeyValuePair<Guid, LocalizedText> keyValuePair in terms)
            {
                item.Terms[keyValuePair.Key] = keyValuePair.Value;
            }
        }

        /// <summary>
        /// Replaces or creates the entry. The dictionary passed in becomes Terms directly in both
        /// branches.
        /// </summary>
        protected virtual void SetItem(CultureInfo isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            ICollection<LocalizedCollectionItem> items = EnsureItem(isoCode);
            LocalizedCollectionItem? item = items.FirstOrDefault(i => i.ReferenceGuid == referenceGuid);
            if (item != null)
            {
                item.Terms = terms;
                return;
            }

            item = new LocalizedCollectionItem()
            {
                ReferenceGuid = referenceGuid,
                Terms = terms
            };
            
            items.Add(item);
        }

        /// <summary>
        /// The culture list is ensured first, so the duplicate check below runs on an existing
        /// list.
        /// </summary>
        protected virtual void AddItem(CultureInfo isoCode, Guid referenceGuid, IDictionary<Guid, LocalizedText> terms)
        {
            ICollection<LocalizedCollectionItem> items = EnsureItem(isoCode);
            LocalizedCollectionItem? item = items.FirstOrDefault(i => i.ReferenceGuid == referenceGuid);
            if (item != null)
            {
                throw new ArgumentException($"An item with iso code={isoCode} and reference guid {referenceGuid} already exists.", nameof(referenceGuid));
            }

            item = new LocalizedCollectionItem()
            {
                ReferenceGuid = referenceGuid,
                Terms = terms
            };
            items.Add(item);
        }

        /// <summary>
        /// Removing the last entry of a culture removes the whole culture through the base
        /// RemoveItem, so no empty list is left behind.
        /// </summary>
        protected virtual bool RemoveItem(CultureInfo isoCode, Guid referenceGuid)
        {
            ICollection<LocalizedCollectionItem>? items = GetItem(isoCode);
            LocalizedCollectionItem? item = items?.FirstOrDefault(i => i.ReferenceGuid == referenceGuid);
            if (item == null)
            {
                return false;
            }

            // The item was found, so Count is at least 1 here; Count <= 1 means this item is the
            // only one. Example: a culture holding just R1 loses its culture entry when R1 is
            // removed, while a culture holding R1 and R2 keeps R2.
            if (items!.Count <= 1)
            {
                return RemoveItem(isoCode);
            }

            return items.Remove(item);
        }

        /// <summary>
        /// Returns null at whichever level the lookup fails: culture, reference entry or term.
        /// </summary>
        protected virtual LocalizedText? GetItem(CultureInfo isoCode, Guid referenceGuid, Guid termGuid)
        {
            LocalizedCollectionItem? localizedItem = GetItem(isoCode, referenceGuid);
            return localizedItem != null && localizedItem.Terms.TryGetValue(termGuid, out LocalizedText? value)
                ? value
                : null;
        }

        /// <summary>
        /// Creates every missing level and, for a new term, stores an empty LocalizedText that
        /// callers then fill in.
        /// </summary>
        protected virtual LocalizedText EnsureItem(CultureInfo isoCode, Guid referenceGuid, Guid termGuid)
        {
            LocalizedCollectionItem localizedItem = EnsureItem(isoCode, referenceGuid);
            if (localizedItem.Terms.TryGetValue(termGuid, out LocalizedText? text))
            {
                return text;
            }

            text = new LocalizedText();
            localizedItem.Terms.Add(termGuid, text);

            return text;
        }

        /// <summary>
        /// Overwrites the term's text with the given instance, creating the culture and reference
        /// entry when they are missing.
        /// </summary>
        protected virtual void MergeItem(CultureInfo isoCode, Guid referenceGuid, Guid termGuid, LocalizedText value)
        {
            LocalizedCollectionItem localizedItem = EnsureItem(isoCode, referenceGuid);
            localizedItem.Terms[termGuid] = value;
        }

        /// <summary>
        /// Behaves like the term-level MergeItem: ensures the entry and writes through the indexer,
        /// replacing any existing text.
        /// </summary>
        protected virtual void SetItem(CultureInfo isoCode, Guid referenceGuid, Guid termGuid, LocalizedText value)
        {
            LocalizedCollectionItem localizedItem = EnsureItem(isoCode, referenceGuid);
            localizedItem.Terms[termGuid] = value;
        }

        /// <summary>
        /// Dictionary.Add would throw on a duplicate anyway; the explicit check gives a message
        /// naming the culture, reference and term.
        /// </summary>
        protected virtual void AddItem(CultureInfo isoCode, Guid referenceGuid, Guid termGuid, LocalizedText value)
        {
            LocalizedCollectionItem localizedItem = EnsureItem(isoCode, referenceGuid);
            if (localizedItem.Terms.ContainsKey(termGuid))
            {
                throw new ArgumentException($"An item with iso code={isoCode}, reference guid {referenceGuid} and term guid {termGuid} already exists.", nameof(termGuid));
            }
            localizedItem.Terms.Add(termGuid, value);
        }

        /// <summary>
        /// Returns false when the entry or the term is missing; a missing culture makes GetItem
        /// return null, which ends here as false.
        /// </summary>
        protected virtual bool RemoveItem(CultureInfo isoCode, Guid referenceGuid, Guid termGuid)
        {
            LocalizedCollectionItem? localizedItem = GetItem(isoCode, referenceGuid);
            return localizedItem != null && localizedItem.Terms.Remove(termGuid);
        }
    }
}
