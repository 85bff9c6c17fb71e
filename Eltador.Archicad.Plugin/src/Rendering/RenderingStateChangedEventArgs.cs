/*
 * Event data for a rendering state transition, holding the state before and after, both fixed at
 * construction.
 */
using System;

namespace Eltador.Archicad.Plugin.Rendering
{
    public class RenderingStateChangedEventArgs : EventArgs
    {
        public RenderingState OldState { get; }

        public RenderingState NewState { get; }
        
        public RenderingStateChangedEventArgs(
            RenderingState oldState,
            RenderingState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
    }
}
