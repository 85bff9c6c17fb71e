/*
 * Carries the state before and after a change, as raised by CurrentRenderingStateProvider.
 */
using System;

namespace Eltador.Rhino.Plugin.Rendering;

public class RenderingStateChangedEventArgs : EventArgs
{
    public RenderingState OldState { get; }
    public RenderingState NewState { get; }

    public RenderingStateChangedEventArgs(RenderingState oldState, RenderingState newState)
    {
        OldState = oldState;
        NewState = newState;
    }
}
