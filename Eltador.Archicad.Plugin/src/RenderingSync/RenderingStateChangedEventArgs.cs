/*
 * Carries the rendering state before and after a change, as raised by the state provider's change
 * event.
 */
using System;

namespace Eltador.Archicad.Plugin.RenderingSync
{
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
}
