using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Eltador
{
    /// <summary>
    /// Extension methods for the <see cref="ICollection{T}"/> interface.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// This extension method is necessary because the AddRange is not supported in the ICollection interface.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> collection)
        {
            // List<T> takes the whole range in one call. Any other collection gets one Add per
            // item, so an ObservableCollection raises one notice per item.
            if (list is List<T> actualList)
            {
                actualList.AddRange(collection);
            }
            else
            {
                foreach (T item in collection)
                    list.Add(item);
            }
        }

        /// <summary>
        /// This extension method is necessary because the RemoveRange is not supported in the ICollection interface.
        /// </summary>
        public static void RemoveRange<T>(this ICollection<T> list, IEnumerable<T> collection)
        {
            // Each item removes at most one matching occurrence. Items that are not present are
            // ignored, because ICollection.Remove just returns false.
            foreach (T item in collection)
                list.Remove(item);
        }

        /// <summary>
        /// Provides a for-each iterator for any enumerable.
        /// </summary>
        /// <typeparam name="TItem">The type of the collection items.</typeparam>
        /// <param name="sequence">The collection to iterate.</param>
        /// <param name="action">The action to apply to each item.</param>
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            // Only the sequence is checked. An empty sequence never calls action.
            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            foreach (var item in sequence)
            {
                action(item);
            }
        }

        /// <summary>
        /// Performs a string.Join on an enumerabale of objects using ToString().
        /// </summary>
        /// <typeparam name="TItem">The type of the items.</typeparam>
        /// <param name="sequence">The items to join.</param>
        /// <param name="separator">The separator to use.</param>
        /// <returns>The concatenated string.</returns>
        public static string JoinStrings<TItem>(this IEnumerable<TItem> sequence, string separator)
        {
            // Null items convert to null, and appending null to a StringBuilder adds no text.
            return sequence.JoinStrings(separator, item => item?.ToString());
        }

        /// <summary>
        /// Performs a string.Join on an enumerabale of objects using the supplied converter methods.
        /// </summary>
        /// <typeparam name="TItem">The type of the items.</typeparam>
        /// <param name="sequence">The items to join.</param>
        /// <param name="separator">The separator to use.</param>
        /// <param name="converter">The converter method.</param>
        /// <returns>The concatenated string.</returns>
        public static string JoinStrings<TItem>(this IEnumerable<TItem> sequence, string separator, Func<TItem, string> converter)
        {
            var output = new StringBuilder();
            // The separator depends on the builder's length, not on the item's position. With ",",
            // ["", "a", "b"] gives "a,b" while ["a", "", "b"] gives "a,,b".
            sequence.Aggregate(
                output, 
                (builder, item) => 
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(separator);
                    }

                    builder.Append(converter(item));

                    return builder;
                });

            return output.ToString();
        }

        /// <summary>
        /// ConcurrentDictionary doesn't have a compare remove method that is AOT compliant. The method in the underlying
        /// dictionary is virtual so it fails in this situation.
        /// 
        /// When the platform is fixed then this can go away.
        /// </summary>
        public static bool CompareRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // The explicit ICollection<KeyValuePair> Remove deletes the entry only when the key is
            // present and its current value equals value. Otherwise it returns false and changes
            // nothing.
            return ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Remove(new KeyValuePair<TKey, TValue>(key, value));
        }

        /// <summary>
        /// AddOrUpdate method missing from Dictionary.
        /// </summary>
        /// <typeparam name="TKey">Type of key.</typeparam>
        /// <typeparam name="TValue">Type of value.</typeparam>
        /// <param name="dictionary">Dictionary instance.</param>
        /// <param name="key">Key.</param>
        /// <param name="add">Delegate used to generate new value for key if key doesn't exist.</param>
        /// <param name="update">Delegate used to update value for existing key.</param>
        /// <returns>Value for key. This will be either the existing value for the key if the
        /// key is already in the dictionary, or the new value if the key was not in the dictionary..</returns>
        public static TValue AddOrUpdate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> add, Func<TKey, TValue, TValue> update)
        {
            // update gets the existing value and add gets only the key. Whichever result comes
            // back is stored and returned.
            var returnValue = dictionary.TryGetValue(key, out var existingValue) ? update(key, existingValue) : add(key);
            dictionary[key] = returnValue;
            return returnValue;
        }

        /// <summary>
        /// GetOrAdd method missing from Dictionary.
        /// </summary>
        /// <typeparam name="TKey">Type of key.</typeparam>
        /// <typeparam name="TValue">Type of value.</typeparam>
        /// <param name="dictionary">Dictionary instance.</param>
        /// <param name="key">Key.</param>
        /// <param name="add">Delegate used to create new value for key if key doesn't exist.</param>
        /// <returns>Value for key. This will be either the existing value for the key if the
        /// key is already in the dictionary, or the new value if the key was not in the dictionary..</returns>
        public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> add)
        {
            // add runs only on a miss. If add throws, nothing is stored.
            if (!dictionary.TryGetValue(key, out var value))
            {
                dictionary[key] = value = add(key);
            }

            return value;
        }

        /// <summary>
        /// Converts an enumerable to a dictionary using PLINQ.
        /// </summary>
        /// <typeparam name="TSource">Type of source items.</typeparam>
        /// <typeparam name="TKey">Type of the dictionary key.</typeparam>
        /// <typeparam name="TElement">Type of the dictionary value.</typeparam>
        /// <param name="source">Source enumerable</param>
        /// <param name="keySelector">Selector for the dictionary key.</param>
        /// <param name="elementSelector">Selector for the dictionary value.</param>
        /// <param name="comparer">Comparer for the dictionary key.</param>
        /// <returns></returns>
        public static Dictionary<TKey, TElement> ToDictionaryParallel<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer = null)
        {
            // The selectors run concurrently on pool threads, so they must be thread-safe.
            // Duplicate keys throw from ToDictionary, and a null comparer falls back to the
            // default one.
            return source.AsParallel().Select(s => (key: keySelector(s), element: elementSelector(s))).ToDictionary(t => t.key, t => t.element, comparer ?? EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Converts an enumerable to a Lazy.
        /// This is useful for lazy binding of WPF collections which shouldn't instantiate touch anything.
        /// </summary>
        [UnconditionalSuppressMessage("AssemblyLoadTrimming", "IL2091", Justification = "No instances created by lazy")]
        public static IEnumerable<Lazy<T>> ToLazy<T>(this IEnumerable<T> source)
        {
            // Deferred: nothing is enumerated until the result is. Each Lazy wraps an item that
            // already exists.
            return source.Select(t => new Lazy<T>(() => t));
        }

        /// <summary>
        /// Subscribes PropertyChangedEventHandler functionality to a collection of objects which implement <see cref="INotifyPropertyChanged" />.
        /// Warning: make sure you remove property changed handlers if the collection can be extended or modified. Alternatively you could
        /// add your own collection changed handler.
        /// </summary>
        /// <typeparam name="TCollection">The type of the u collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="itemChanged">The item changed.</param>
        /// <param name="collectionChanged">The collection changed.</param>
        public static void SubscribeToChangeNotifications<TCollection>(this TCollection collection, PropertyChangedEventHandler itemChanged, NotifyCollectionChangedEventHandler collectionChanged = null)
            where TCollection : INotifyCollectionChanged, IEnumerable<INotifyPropertyChanged>
        {
            // The shared static handler moves itemChanged onto items that are added later and off
            // items that are removed.
            collection.CollectionChanged += OnSubscribedCollectionChanged;
            if (collectionChanged != null)
                collection.CollectionChanged += collectionChanged;
            // ConditionalWeakTable.Add throws when the key exists, so a collection can be
            // registered only once until it is unsubscribed. The table does not keep the
            // collection alive.
            RegisteredPropertyChangedHandlers.Add(collection, itemChanged);

            // Items that are already present are wired here. Later items are wired in
            // OnSubscribedCollectionChanged.
            foreach (var item in collection)
            {
                item.PropertyChanged += itemChanged;
            }
        }

        /// <summary>
        /// Unsubscribes from the change notifications.
        /// </summary>
        /// <typeparam name="TCollection">The type of the collection.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="itemChanged">The item changed.</param>
        /// <param name="collectionChanged">The collection changed.</param>
        public static void UnsubscribeFromChangeNotifications<TCollection>(this TCollection collection, PropertyChangedEventHandler itemChanged, NotifyCollectionChangedEventHandler collectionChanged = null)
            where TCollection : INotifyCollectionChanged, IEnumerable<INotifyPropertyChanged>
        {
            collection.CollectionChanged -= OnSubscribedCollectionChanged;
            if (collectionChanged != null)
                collection.CollectionChanged -= collectionChanged;

            foreach (var item in collection)
            {
                item.PropertyChanged -= itemChanged;
            }

            // Removing the entry allows the same collection to be subscribed again.
            RegisteredPropertyChangedHandlers.Remove(collection);
        }

        /// <summary>
        /// Handles the moment the collection changes (items added and removed).
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        /// <exception cref="InvalidOperationException">Cannot clear handlers after a reset event. Tip: call UnsubscribeFromChangeNotifications before clearing.</exception>
        private static void OnSubscribedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems, so the handlers on the cleared items could not be
            // detached.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                throw new InvalidOperationException("Cannot clear handlers after a reset event. Tip: call UnsubscribeFromChangeNotifications before clearing.");
            }

            // When sender is not registered, handler stays null and the += / -= below do nothing.
            RegisteredPropertyChangedHandlers.TryGetValue(sender, out var handler);

            // Replace and Move supply both lists. A moved item is detached, then reattached, so it
            // ends with a single subscription.
            foreach (INotifyPropertyChanged oldItem in e.OldItems?.Cast<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>())
            {
                oldItem.PropertyChanged -= handler;
            }
            foreach (INotifyPropertyChanged newItem in e.NewItems?.Cast<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>())
            {
                newItem.PropertyChanged += handler;
            }
        }

        /// <summary>
        /// Registers the property changed handlers.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, PropertyChangedEventHandler> RegisteredPropertyChangedHandlers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, PropertyChangedEventHandler>();
    }
}
