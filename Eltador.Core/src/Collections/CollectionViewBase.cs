using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.Collections
{
    /// <summary>
    /// This is a readonly list that represents the data from a source collection. 
    /// Note that this is not itself a collection, it only represents it which might
    /// be important if directly accessing the collection and trying to perform collection
    /// changes.
    /// </summary>
    /// <typeparam name="T">The type of the objects represented</typeparam>
    [SuppressMessage("Naming", "CA1711:Identifiers should not have incorrect suffix", Justification = "Naming is different as this is the base class for the other collection views.")]
    public abstract class CollectionViewBase<T> : ReadOnlyObservableCollection<T>
    {
        private int _suppressLevel = 0;

        public CollectionViewBase(IEnumerable<T> source)
            : base(new ObservableCollection<T>())
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            this.SourceCollection = source;
            if (SourceCollection is INotifyCollectionChanged updates)
            {
                // With this view as the lifetime, the source holds only a weak wrapper. The view
                // can then be collected while the source lives on, and the subscription ends with
                // it.
                CollectionChangedWeakEventManager.AddHandler(updates, this.OnSourceCollectionChanged, this);
            }
        }

        protected CollectionViewBase(ObservableCollection<T> source)
            : this((IEnumerable<T>)source)
        {
        }

        protected CollectionViewBase(ReadOnlyObservableCollection<T> source)
            : this((IEnumerable<T>)source)
        {
        }

        protected IEnumerable<T> SourceCollection { get; }

        /// <summary>
        /// Items is the ObservableCollection passed to base, so the cast always succeeds. Derived
        /// views edit this list, and the read-only wrapper relays its notices through
        /// OnCollectionChanged.
        /// </summary>
        protected ObservableCollection<T> ViewItems => (ObservableCollection<T>)this.Items;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // Suppressed while any reset scope is open. Derived views rebuild ViewItems inside a
            // scope, so listeners get one Reset instead of many notices.
            if (_suppressLevel == 0)
                base.OnCollectionChanged(args);
        }

        protected abstract void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Class to manage unoptimized changes to the View list which 
        /// cannot be handled incrementally
        /// </summary>
        protected sealed class CollectionResetScope : IDisposable
        {
            private CollectionViewBase<T>? _owner;

            public CollectionResetScope(CollectionViewBase<T> collection)
            {
                _owner = collection ?? throw new ArgumentNullException(nameof(collection));
                // Scopes nest. Only the outermost one raises Reset, when it is disposed.
                System.Threading.Interlocked.Increment(ref _owner._suppressLevel);
            }

            public void Dispose()
            {
                // Only dispose once
                if (_owner == null)
                    return;
                
                // Reset is raised even if nothing changed inside the scope.
                if (System.Threading.Interlocked.Decrement(ref _owner._suppressLevel) == 0)
                {
                    _owner.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }

                _owner = null;
            }
        }
    }
}
