/*
 * Holds back CollectionChanged notifications while any batch scope is open, then raises a single
 * Reset when the outermost scope closes. BatchAddRange and BatchRemoveRange wrap the per-item
 * extension methods in such a scope.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Eltador.Collections
{
    public sealed class BatchUpdateObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Count of open scopes; notifications pass through only at zero.
        /// </summary>
        private int _suppressLevel;

        public BatchUpdateObservableCollection() : base()
        {
        }

        public BatchUpdateObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void BatchAddRange(IEnumerable<T> items)
        {
            using (this.BatchUpdate())
            {
                this.AddRange(items);
            }
        }

        public void BatchRemoveRange(IEnumerable<T> items)
        {
            using (this.BatchUpdate())
            {
                this.RemoveRange(items);
            }
        }

        public IDisposable BatchUpdate()
        {
            return new BatchUpdateScope(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Only CollectionChanged is held back; the base class still raises PropertyChanged for
            // Count and the indexer on each item.
            if (_suppressLevel == 0)
                base.OnCollectionChanged(e);
        }

        private sealed class BatchUpdateScope : IDisposable
        {
            private BatchUpdateObservableCollection<T>? _owner;

            public BatchUpdateScope(BatchUpdateObservableCollection<T> owner)
            {
                _owner = owner;
                System.Threading.Interlocked.Increment(ref _owner._suppressLevel);
            }

            public void Dispose()
            {
                // Only dispose once
                if (_owner == null)
                    return;

                // With nested scopes the level goes 0, 1, 2; inner dispose returns it to 1 and
                // raises nothing, outer dispose reaches 0 and raises the Reset.
                if (System.Threading.Interlocked.Decrement(ref _owner._suppressLevel) == 0)
                {
                    // raise one Reset instead of many events
                    _owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }

                // A second Dispose then returns early instead of decrementing again.
                _owner = null;
            }
        }
    }
}
