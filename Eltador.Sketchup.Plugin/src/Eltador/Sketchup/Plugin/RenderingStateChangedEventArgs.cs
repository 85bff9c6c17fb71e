/*
 * Event data that carries the rendering state before and after a change, with both values fixed at
 * construction.
 */
using System;

namespace Eltador.Sketchup.Plugin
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
