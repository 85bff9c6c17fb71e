/*
 * Holds the current rendering state and raises a change event with the old and new state whenever
 * a different value is assigned. Records compare by value, so assigning an equal state raises
 * nothing.
 */
using Eltador.Cad.RenderingSync;
using System;

namespace Eltador.Archicad.Plugin.RenderingSync
{
    public class CurrentRenderingStateProvider
    {
        private RenderingState _currentState = new RenderingState();

        public RenderingState CurrentState
        {
            get
            {
                return _currentState;
            }
            set
            {
                if (value != _currentState)
                {
                    var oldState = _currentState;
                    // The field is updated before the event fires, so handlers that read
                    // CurrentState see the new value.
                    _currentState = value;
                    CurrentStateChanged?.Invoke(this, new RenderingStateChangedEventArgs(oldState, _currentState));
                }
            }
        }

        public event EventHandler<RenderingStateChangedEventArgs> CurrentStateChanged;
    }
}
