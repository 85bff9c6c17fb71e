/*
 * Keeps an ObservableCollection of transformed items in step with a source collection that raises
 * change notifications, with each source item mapped through a transform at the same index. The
 * constructor fills the collection from the source's current contents and subscribes to its
 * CollectionChanged event. Each event is then replayed by index as inserts, removals or moves, and
 * Reset rebuilds the whole collection. An optional cleanup action runs on items that leave through
 * removal or clearing. Dispose unsubscribes and, when cleanup is set, clears the collection so the
 * remaining items are cleaned up too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Eltador.Collections
{
    /// <summary>
    ///     A Mirror of the Passed Collection (Takes the contents of the collection and transforms them).
    ///     If the parent collection is observable, this collection will update with changes to the parent Collection.
    /// </summary>
    public sealed class TransformingObservableCollection<T, TSource> : ObservableCollection<T>, IDisposable
    {
        /// <summary>
        /// When null, removed items are dropped without any cleanup.
        /// </summary>
        private readonly Action<T> _cleanup;

        /// <summary>
        /// Kept so that Dispose can unsubscribe and Reset can enumerate the whole source again.
        /// </summary>
        private readonly INotifyCollectionChanged _source;

        private readonly Func<TSource, T> _transform;

        /// <summary>
        /// This constructor is private; FromSource guarantees that source also implements
        /// IEnumerable&lt;TSource&gt;, which the cast in the base call relies on.
        /// </summary>
        private TransformingObservableCollection(INotifyCollectionChanged source,
            Func<TSource, T> transformFunction,
            Action<T> cleanupAction = null)
            : base(((IEnumerable<TSource>)source).Select(transformFunction))
        {
            _source = source;
            _source.CollectionChanged += OnSourceCollectionChanged;
            _transform = transformFunction;
            _cleanup = cleanupAction;
        }

        /// <summary>
        ///     Creates a transforming observable collection that will mirror the source collection with transformed items.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static TransformingObservableCollection<T, TSource> FromSource<TSourceCollection>(
            TSourceCollection source,
            Func<TSource, T> transform,
            Action<T> cleanup = null)
            where TSourceCollection : INotifyCollectionChanged, IEnumerable<TSource>
        {
            if(source == null)
                throw new ArgumentNullException(nameof(source));

            if(transform == null)
                throw new ArgumentNullException(nameof(transform));

            return new TransformingObservableCollection<T, TSource>(source, transform, cleanup);
        }

        private T Transform(TSource sourceItem)
        {
            return _transform.Invoke(sourceItem);
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            void RemoveOldItems(NotifyCollectionChangedEventArgs eventArgs)
            {
                // Every removal uses the same start index because later items shift down; for
                // example, removing 3 items at index 2 calls RemoveAt(2) three times.
                for(var x = 0; x < eventArgs.OldItems.Count; x++)
                {
                    RemoveAt(eventArgs.OldStartingIndex);
                }
            }

            void AddNewItems(NotifyCollectionChangedEventArgs eventArgs)
            {
                for(var x = 0; x < eventArgs.NewItems.Count; x++)
                {
                    var transformedItem = Transform((TSource)eventArgs.NewItems[x]);
                    // New items go in at consecutive indices, so a two-item add at index 4 inserts
                    // at 4 and then at 5.
                    Insert(eventArgs.NewStartingIndex + x, transformedItem);
                }
            }

            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    AddNewItems(e);
                }

                    break;
                case NotifyCollectionChangedAction.Move:
                {
                    if(e.OldItems.Count == 1)
                    {
                        Move(e.OldStartingIndex, e.NewStartingIndex);
                    } else
                    {
                        // The block is copied before it is removed, so the items that were already
                        // transformed are reused and not transformed again.
                        var items = this.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToList();

                        // The base removal is used so the cleanup action does not run on items
                        // that are inserted again below.
                        for(var x = 0; x < items.Count; x++)
                        {
                            base.RemoveItem(e.OldStartingIndex);
                        }
                        // The inherited Insert is not overridden, so the copied items go back in
                        // unchanged at consecutive indices starting from the new index.
                        for(var i = 0; i < items.Count; ++i)
                        {
                            Insert(e.NewStartingIndex + i, items[i]);
                        }
                    }
                }

                    break;
                case NotifyCollectionChangedAction.Remove:
                {
                    RemoveOldItems(e);
                }

                    break;
                case NotifyCollectionChangedAction.Replace:
                {
                    // The replaced items go through the overridden removal, so cleanup runs on
                    // them before the transformed replacements are inserted.
                    RemoveOldItems(e);
                    AddNewItems(e);
                }

                    break;
                case NotifyCollectionChangedAction.Reset:
                {
                    // A Reset event carries no item lists, so the collection is cleared, which
                    // runs cleanup, and then rebuilt from the full current source.
                    Clear();
                    foreach(var item in (IEnumerable<TSource>)_source)
                    {
                        Add(Transform(item));
                    }
                }

                    break;
            }
        }

        public void Dispose()
        {
            _source.CollectionChanged -= OnSourceCollectionChanged;
            // Without a cleanup action the items are left in the collection after it is disposed.
            if(_cleanup != null)
            {
                Clear();
            }
        }

        protected override void ClearItems()
        {
            if(_cleanup != null)
            {
                // Cleanup runs on every item before the base call empties the list and raises a
                // single Reset notification.
                foreach(var item in Items)
                {
                    _cleanup.Invoke(item);
                }
            }
            
            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            if(_cleanup != null)
            {
                // The item is read before it is removed, and cleanup runs only after the base
                // removal has raised its change notification.
                var item = this[index];
                base.RemoveItem(index);
                _cleanup.Invoke(item);
            } else { base.RemoveItem(index); }
        }
    }
}
