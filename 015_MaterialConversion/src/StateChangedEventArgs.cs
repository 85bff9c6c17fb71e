/*
 * Carries both the previous and the new ViewerState for StateContainer.ValueChanged; both are
 * fixed at construction and only read afterward.
 */
using System;

namespace MaterialConversion
{
    public class StateChangedEventArgs : EventArgs
    {
        private readonly ViewerState _state;
        private readonly ViewerState _oldState;

        /// <summary>
        /// Takes the old state first and the new one second.
        /// </summary>
        public StateChangedEventArgs(ViewerState oldState, ViewerState newState)
        {
            this._state = newState;
            this._oldState = oldState;
        }

        public ViewerState OldState
        {
            get
            {
                return this._oldState;
            }
        }

        public ViewerState NewState
        {
            get
            {
                return this._state;
            }
        }

    }
}
