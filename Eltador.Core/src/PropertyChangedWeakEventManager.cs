using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Eltador
{
    /// <summary>
    /// Allows strong delegates to be used as weak references for the PropertyChanged event.
    /// </summary>
    public static class PropertyChangedWeakEventManager
    {
        /// <summary>
        /// Adds a handler to the source INotifyPropertyChanged. The handler will be automatically removed when the IWeakSubscriptionLifetime is disposed.
        /// </summary>
        /// <param name="source">The event source object.</param>
        /// <param name="handler">The handler to register.</param>
        /// <param name="lifetime">The lifetime to use for this subscription</param>
        /// <param name="properties">
        /// If empty, signifies that you want to listen to every property changed event, and
        /// you're OK with GetType().GetProperty() not being used for listening.
        /// If explicitly specified, some wrapping is performed so that the source event does not need reflection to determine
        /// if the sender.GetType().GetProperty(eventArgs.PropertyName) is non-null.
        /// Just specify one property name in the params list, and everything just works as you'd intuitively expect.
        /// </param>
        public static void AddHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler, IWeakSubscriptionLifetime lifetime, params string[] properties)
        {
            // The cast to object selects the general overload instead of recursing.
            AddHandler(source, handler, (object)lifetime, properties);
        }

        /// <summary>
        /// Adds a handler to the source INotifyPropertyChanged. The handler will be automatically removed when the lifetime is garbage collected.
        /// </summary>
        /// <param name="source">The event source object.</param>
        /// <param name="handler">The handler to register.</param>
        /// <param name="lifetime">The lifetime to use for this subscription</param>
        /// <param name="properties">
        /// If empty, signifies that you want to listen to every property changed event, and
        /// you're OK with GetType().GetProperty() not being used for listening.
        /// If explicitly specified, some wrapping is performed so that the source event does not need reflection to determine
        /// if the sender.GetType().GetProperty(eventArgs.PropertyName) is non-null.
        /// Just specify one property name in the params list, and everything just works as you'd intuitively expect.
        /// </param>
        public static void AddHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler, object lifetime, params string[] properties)
        {
            // A string here is almost always a property name bound to lifetime by mistake. String
            // literals are interned and never collected, so such a subscription would never end.
            if (lifetime is string)
            {
                throw new ArgumentException($"You have accidentally supplied the property name '{lifetime}' as the '{nameof(lifetime)}' argument! Please provide either 'this' or a valid IWeakSubscriptionLifetime as a '{nameof(lifetime)}' argument!", nameof(lifetime));
            }

            // An empty array passes, because Any is false for it. Only null or empty entries are
            // rejected.
            if (properties.Any(string.IsNullOrEmpty) == true)
            {
                throw new ArgumentException("If you want to listen to ALL property changes, simply omit the 'properties' argument. Do not use 'null' or 'string.Empty' as the property name argument!", nameof(properties));
            }

            // With no names, every notice is forwarded, including one with a null or empty name.
            var inner = 
                (properties.Length == 0) ? 
                    new EventHandler<PropertyChangedEventArgs>(handler.Invoke) : 
                    BuildWrappedEventHandler(handler, properties);

            // Assigned after declaration, so the unsubscribe lambda removes the same delegate that
            // is attached below.
            PropertyChangedEventHandler weakHandler = null;
            weakHandler = new PropertyChangedEventHandler(
                    WeakEventHandler.Build(inner, lifetime, h => source.PropertyChanged -= weakHandler).Invoke
                );
            // The source holds only the weak wrapper. The handler stays alive as long as lifetime
            // does, through the subscription collection.
            source.PropertyChanged += weakHandler;
        }

        /// <summary>
        /// Builds a new event handler which only forwards specific property changed events.
        /// </summary>
        /// <param name="innerHandler">The inner handler to fire if the event matches one in the filter list.</param>
        /// <param name="properties">The property filter/list.</param>
        /// <returns>The wrapped event handler.</returns>
        private static EventHandler<PropertyChangedEventArgs> BuildWrappedEventHandler(PropertyChangedEventHandler innerHandler, string[] properties)
        {
            // The default string comparer is ordinal: names match case-sensitively, and duplicates
            // collapse.
            var propertySet = new HashSet<string>(properties);
            return (sender, eventArgs) =>
            {
                // With a filter present, a null or empty name (all properties changed) is not
                // forwarded.
                if (!string.IsNullOrEmpty(eventArgs.PropertyName) && propertySet.Contains(eventArgs.PropertyName))
                {
                    innerHandler(sender, eventArgs);
                }
            };
        }
    }
}
