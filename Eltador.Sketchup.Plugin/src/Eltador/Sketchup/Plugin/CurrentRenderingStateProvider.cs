using System;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// Holds the current rendering state and raises a change event only when a different state is assigned.
    /// </summary>
    public class CurrentRenderingStateProvider
    {
        private RenderingState _currentState = new() { AreLiveUpdatesRequested = true, AreLiveUpdatesPossible = true };

        public RenderingState CurrentState
        {
            get => _currentState;
            set
            {
                if (value != _currentState)
                {
                    var oldState = _currentState;
                    _currentState = value;
                    CurrentStateChanged?.Invoke(this, new RenderingStateChangedEventArgs(oldState, _currentState));
                }
            }
        }

        public event EventHandler<RenderingStateChangedEventArgs> CurrentStateChanged;
    }
}
