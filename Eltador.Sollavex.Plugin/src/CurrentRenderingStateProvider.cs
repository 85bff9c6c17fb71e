/*
 * Holds the current rendering state, which starts as a new RenderingState, and raises
 * CurrentStateChanged with the old and new values whenever a different state is assigned.
 */
using System;

namespace Eltador.Sollavex.Plugin
{
    public class CurrentRenderingStateProvider : ICurrentRenderingStateProvider
    {
        private RenderingState _currentState = new RenderingState();

        public RenderingState CurrentState
        {
            get => _currentState;
            set
            {
                // A value that is not different under != from the current state is ignored and
                // raises no event.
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
