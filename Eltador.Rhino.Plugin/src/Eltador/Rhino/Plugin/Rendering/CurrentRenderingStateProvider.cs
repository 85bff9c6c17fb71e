/*
 * Holds the current rendering state and raises CurrentStateChanged with the old and new values
 * whenever a different state is assigned.
 */
using System;

namespace Eltador.Rhino.Plugin.Rendering;

public class CurrentRenderingStateProvider
{
    private RenderingState _currentState = new() { AreLiveUpdatesRequested = true, AreLiveUpdatesPossible = true };

    public RenderingState CurrentState
    {
        get => _currentState;
        set
        {
            // Records compare by value, so assigning an equal state raises no event.
            if (value != _currentState)
            {
                RenderingState oldState = _currentState;
                _currentState = value;
                CurrentStateChanged?.Invoke(this, new RenderingStateChangedEventArgs(oldState, _currentState));
            }
        }
    }

    public event EventHandler<RenderingStateChangedEventArgs>? CurrentStateChanged;
}
