/*
 * Carries the previous and the new rendering state of one change; both are fixed at construction.
 */
using System;

namespace Eltador.Sollavex.Plugin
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
