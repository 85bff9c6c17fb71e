/*
 * Holds one current ViewerState and raises ValueChanged with the old and new values whenever Value
 * is assigned. Subscribe lets a caller edit a copy and commits it only when CompareStates finds a
 * difference, so edits that change nothing raise no event.
 */
using System;

namespace MaterialConversion
{
    public class StateContainer : IObservableValue
    {
        /// <summary>
        /// Starts from a fresh ViewerState, so every flag begins false.
        /// </summary>
        private ViewerState _state = new ViewerState();
        public ViewerState Value
        {
            get
            {
                return _state;
            }
            set
            {
                ViewerState oldState = _state;
                _state = value;
                // Fires on every assignment, even when the state is unchanged; only Subscribe
                // filters out unchanged states.
                ValueChanged?.Invoke(this, new StateChangedEventArgs(oldState, _state));
            }
        }
        
        public event EventHandler<StateChangedEventArgs> ValueChanged;

        public void Subscribe(Action<ViewerState> changeAction)
        {
            // The caller edits a shallow copy, so the live state stays untouched if nothing
            // changes.
            ViewerState temp = Value.Clone();

            changeAction(temp);

            if (!CompareStates(temp, Value))
            {
                // For example, flipping IsCapturing from false to true makes CompareStates return
                // false, so the copy is stored and the event reports the original as OldState.
                Value = temp;
            }
        }

        private static bool CompareStates(ViewerState firstState, ViewerState secondOldState)
        {
            // True when exactly one side is null, so a null and a non-null state count as
            // different; two nulls pass on to the reference check and count as equal.
            if ((firstState == null) ^ (secondOldState == null))
            {
                return false;
            }

            if (firstState == secondOldState)
            {
                return true;
            }

            return firstState.IsRunning == secondOldState.IsRunning &&
                firstState.IsLiveUpdatesPaused == secondOldState.IsLiveUpdatesPaused &&
                firstState.IsLiveUpdatesEnabled == secondOldState.IsLiveUpdatesEnabled &&
                firstState.IsCapturing == secondOldState.IsCapturing &&
                firstState.IsBimModeActive == secondOldState.IsBimModeActive &&
                firstState.IsCameraSyncEnabled == secondOldState.IsCameraSyncEnabled &&
                object.Equals(firstState.RenderedDocument, secondOldState.RenderedDocument) &&
                object.Equals(firstState.LiveViewport, secondOldState.LiveViewport);
        }
    }
}
