/*
 * Event data that reads the mode and its availability from the state object when accessed, so the
 * values reflect that object's current state, not a snapshot.
 */
using System;

namespace Eltador
{
    public class GuiModeAvailabilityChangedEventArgs : EventArgs
    {
        private readonly IApplicationModeState _applicationModeState;
        public GuiMode Mode => _applicationModeState.GuiMode;

        public bool IsAvailable => _applicationModeState.IsAvailable;

        public GuiModeAvailabilityChangedEventArgs(IApplicationModeState applicationModeState)
        {
            _applicationModeState = applicationModeState;
        }
    }
}
