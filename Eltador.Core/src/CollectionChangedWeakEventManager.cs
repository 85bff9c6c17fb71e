using System.Collections.Specialized;

namespace Eltador
{
    /// <summary>
    /// Allows strong delegates to be used as weak references for the collection <see cref="INotifyCollectionChanged.CollectionChanged"/> event.
    /// </summary>
    public static class CollectionChangedWeakEventManager
    {
        /// <summary>
        /// Adds a handler to the source INotifyCollectionChanged. The handler will be automatically removed when the IWeakSubscriptionLifetime is disposed.
        /// </summary>
        /// <param name="source">The event source object.</param>
        /// <param name="handler">The handler to register.</param>
        /// <param name="lifetime">The lifetime to use for this subscription</param>
        public static void AddHandler(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler, IWeakSubscriptionLifetime lifetime)
        {
            // The cast to object selects the general overload below; without it this call would
            // bind back to itself.
            AddHandler(source, handler, (object)lifetime);
        }

        /// <summary>
        /// Adds a handler to the source INotifyCollectionChanged. The handler will be automatically removed when the lifetime is garbage collected.
        /// </summary>
        /// <param name="source">The event source object.</param>
        /// <param name="handler">The handler to register.</param>
        /// <param name="lifetime">The lifetime to use for this subscription</param>
        public static void AddHandler(INotifyCollectionChanged source, NotifyCollectionChangedEventHandler handler, object lifetime)
        {
            // Declared first and assigned after, so the unsubscribe lambda captures the final
            // delegate and removes exactly the one attached to the source.
            NotifyCollectionChangedEventHandler weakHandler = null;
            weakHandler = new NotifyCollectionChangedEventHandler(
                    WeakEventHandler.Build<NotifyCollectionChangedEventArgs>(handler.Invoke, lifetime, h => source.CollectionChanged -= weakHandler).Invoke
                );

            // The source holds only the weak wrapper, so it does not keep the handler's target
            // alive. The handler lives as long as the lifetime object.
            source.CollectionChanged += weakHandler;
        }
    }
}
