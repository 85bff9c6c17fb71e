/*
 * Holds the shared rendering state and raises CurrentStateChanged, carrying the old and new
 * values, when a different state is assigned.
 */
using System;

namespace Eltador.Archicad.Plugin.Rendering;

public class CurrentRenderingStateProvider
{
    private RenderingState _currentState = new();
    public event EventHandler<RenderingStateChangedEventArgs> CurrentStateChanged;
    
    public RenderingState CurrentState
    {
        get => _currentState;
        set
        {
            // Assigning a state equal to the current one under the type's != operator changes
            // nothing and raises no event.
            if (value != _currentState)
            {
                var oldState = _currentState;
                _currentState = value;
                CurrentStateChanged?.Invoke(this, new RenderingStateChangedEventArgs(oldState, _currentState));
            }
        }
    }
}
