/*
 * Holder of a ViewerState exposing a ValueChanged event and a Subscribe method that takes an
 * Action of ViewerState.
 */
using System;
using System.Runtime.CompilerServices;

namespace MaterialConversion {
    public interface IObservableValue {
        ViewerState Value { get; set; }
        event EventHandler<StateChangedEventArgs> ValueChanged;
        void Subscribe(Action<ViewerState> handler);
    }
}
