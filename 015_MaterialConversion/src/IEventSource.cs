/*
 * Raises Changed with MultiViewEventArgs to any subscribed handlers.
 */
using System;

namespace MaterialConversion {
    public interface IEventSource {
        event EventHandler<MultiViewEventArgs> Changed;
    }
}
