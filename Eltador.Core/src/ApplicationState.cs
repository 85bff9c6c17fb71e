/*
 * Keeps the application in one GUI mode at a time and coordinates the six mode state objects
 * behind those modes. Entering or leaving a mode goes through GenericStateToggle. It disables the
 * current mode's state, toggles the target state, then commits GuiMode through TrySetGuiMode,
 * where GuiModeChanging handlers may still cancel and the toggle is rolled back. A change in the
 * active document, or blocked live updates, forces a return to Default. Availability changes of
 * any mode state are forwarded as GuiModeAvailabilityChanged. _pendingGuiMode links TrySetGuiMode
 * and ResetGuiMode so a reset does not recurse while a switch to Default is being announced.
 */
using Eltador.Bim;
using Eltador.Collaboration;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;
using Eltador.SiteContext;
using Eltador.ViewManagement;
using Eltador.VideoRecording;
using Eltador.WorldTransfer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador
{
    public class ApplicationState : IApplicationState, IBimModeApplicationState
    {
        /// <summary>
        /// One state object per switchable mode; Default and Restricted have none.
        /// </summary>
        private readonly BimModeState _bimModeState;
        private readonly CollaborationModeState _collaborationModeState;
        private readonly VideoEditorModeState _videoEditorModeState;
        private readonly ViewManagementModeState _viewManagementModeState;
        private readonly AssetLibraryModeState _assetLibraryModeState;
        private readonly SiteContextModeState _siteContextModeState;
        /// <summary>
        /// Read only to hand back the last entity selection after entering Bim or Collaboration.
        /// </summary>
        private readonly SelectionState _selectionState;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly ILiveUpdatesState _liveUpdatesState;
        /// <summary>
        /// Target mode while GuiModeChanging handlers run, null otherwise; only TrySetGuiMode sets
        /// and clears it.
        /// </summary>
        private GuiMode? _pendingGuiMode;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<GuiModeChangingEventArgs> GuiModeChanging;
        public event EventHandler<GuiModeChangedEventArgs> GuiModeChanged;
        public event EventHandler<GuiModeAvailabilityChangedEventArgs> GuiModeAvailabilityChanged;

        /// <summary>
        /// True only when the observer reports the source as accessible and a non-null source
        /// supports embedded data; a null IsSourceAccessible or Source counts as false.
        /// </summary>
        private bool ValidDocumentOpen =>
            _rendererActiveDocumentObserver.IsSourceAccessible == true &&
            _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData == true;

        public ApplicationState(BimModeState bimModeState,
                                CollaborationModeState collaborationModeState,
                                VideoEditorModeState videoEditorModeState,
                                ViewManagementModeState viewManagementModeState,
                                AssetLibraryModeState assetPlacementModeState,
                                SiteContextModeState siteContextModeState,
                                SelectionState selectionState,
                                IRendererActiveDocumentObserver rendererActiveDocumentObserver,
                                ILiveUpdatesState liveUpdatesState)
        {
            _bimModeState = bimModeState;
            _collaborationModeState = collaborationModeState;
            _videoEditorModeState = videoEditorModeState;
            _viewManagementModeState = viewManagementModeState;
            _assetLibraryModeState = assetPlacementModeState;
            _siteContextModeState = siteContextModeState;

            var applicationModeStates = new List<IApplicationModeState>
            {
                bimModeState,
                collaborationModeState,
                videoEditorModeState,
                viewManagementModeState,
                assetPlacementModeState,
                siteContextModeState,
            };
            foreach (var modeState in applicationModeStates)
            {
                // Uses the weak event manager filtered to IsAvailable, so these subscriptions do
                // not keep this object alive and other property changes are ignored.
                System.ComponentModel.PropertyChangedEventManager.AddHandler(modeState,
                                                ApplicationModeState_OnIsModeAvailableChanged,
                                                nameof(BaseApplicationModeState.IsAvailable));
            }

            _selectionState = selectionState;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _liveUpdatesState = liveUpdatesState;
            _rendererActiveDocumentObserver.PropertyChanged += RendererActiveDocumentObserver_PropertyChanged;
            _liveUpdatesState.PropertyChanged += LiveUpdatesState_PropertyChanged;
        }

        private void RendererActiveDocumentObserver_PropertyChanged(object sender,
                                                                    System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Runs on every property change of the observer. As soon as no accessible document
            // with embedded-data support is active, the app falls back to Default, whatever mode
            // it was in.
            if (!ValidDocumentOpen)
            {
                ResetGuiMode();
            }
        }

        private void LiveUpdatesState_PropertyChanged(object sender,
                                                      System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only AssetLibrary is left here; other modes stay active while live updates are
            // blocked.
            if (_liveUpdatesState.AreLiveUpdatesBlockedByCad &&
                GuiMode == GuiMode.AssetLibrary)
            {
                // Leave mode when no updates can be received
                ResetGuiMode();
            }
        }

        private void ApplicationModeState_OnIsModeAvailableChanged(object sender,
                                                                   System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender is the mode state itself, passed on so listeners can tell which mode's
            // availability changed.
            var modeState = (IApplicationModeState) sender;
            GuiModeAvailabilityChanged?.Invoke(this, new GuiModeAvailabilityChangedEventArgs(modeState));
        }

        /// <summary>
        /// Leaves the current mode and returns to Default. Returns true when already in Default and
        /// false in Restricted, which this method cannot leave.
        /// </summary>
        public bool ResetGuiMode()
        {
            // Prevent recursive states
            if (_pendingGuiMode == GuiMode.Default)
            {
                // A switch to Default is already being announced to GuiModeChanging handlers, so a
                // handler calling this again succeeds without starting a second switch.
                return true;
            }

            switch (GuiMode)
            {
                case GuiMode.Default:       return true;
                case GuiMode.Restricted:    return false;
                case GuiMode.Collaboration: return GenericStateToggle(GuiMode.Collaboration, _collaborationModeState.TrySetEnabled, false);
                // Bim goes through the explicit interface implementation, which ends in the same
                // GenericStateToggle call as the other modes.
                case GuiMode.Bim:           return ((IBimModeApplicationState) this).TrySetEnabled(false);
                case GuiMode.VideoEditor:   return GenericStateToggle(GuiMode.VideoEditor, _videoEditorModeState.TrySetEnabled, false);
                case GuiMode.ViewManagement: return GenericStateToggle(GuiMode.ViewManagement, _viewManagementModeState.TrySetEnabled, false);
                case GuiMode.AssetLibrary:  return GenericStateToggle(GuiMode.AssetLibrary, _assetLibraryModeState.TrySetEnabled, false);
                case GuiMode.SiteContext:   return GenericStateToggle(GuiMode.SiteContext, _siteContextModeState.TrySetEnabled, false);

                // Any GuiMode value not listed throws NotImplementedException.
                default: throw new NotImplementedException();
            }
        }

        public bool TryEnterGuiMode(GuiMode mode)
        {
            // Already being in the mode counts as success, without touching any state or raising
            // events.
            return GuiMode == mode || InternalTryEnterGuiMode(mode);
        }

        /// <summary>
        /// Maps each mode to the toggle that enables it: Default means reset and Restricted is
        /// never entered. GenericStateToggle also uses this to re-enter the previous mode after a
        /// cancelled switch.
        /// </summary>
        private bool InternalTryEnterGuiMode(GuiMode mode)
        {
            switch (mode)
            {
                case GuiMode.Default:        return ResetGuiMode();
                case GuiMode.Restricted:     return false;
                case GuiMode.Collaboration:  return GenericStateToggle(GuiMode.Collaboration, _collaborationModeState.TrySetEnabled, true);
                case GuiMode.Bim:            return ((IBimModeApplicationState) this).TrySetEnabled(true);
                case GuiMode.VideoEditor:    return GenericStateToggle(GuiMode.VideoEditor, _videoEditorModeState.TrySetEnabled, true);
                case GuiMode.ViewManagement: return GenericStateToggle(GuiMode.ViewManagement, _viewManagementModeState.TrySetEnabled, true);
                case GuiMode.AssetLibrary:  return GenericStateToggle(GuiMode.AssetLibrary, _assetLibraryModeState.TrySetEnabled, true);
                case GuiMode.SiteContext:    return GenericStateToggle(GuiMode.SiteContext, _siteContextModeState.TrySetEnabled, true);

                default:                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same as TryEnterGuiMode, but for Bim and Collaboration it also returns the selection
        /// state's last event when it is an EntitySelectionEventArgs. The out value is null on
        /// failure, for other event types and for every other mode.
        /// </summary>
        public bool TryEnterGuiMode(GuiMode mode, out EntitySelectionEventArgs lastSelectionEvent)
        {
            lastSelectionEvent = null;

            // Bim and Collaboration run their toggle even when already current; only the fallback
            // call below returns early in that case.
            switch (mode)
            {
                case GuiMode.Bim:
                    return ((IBimModeApplicationState) this).TrySetEnabled(true, out lastSelectionEvent);

                case GuiMode.Collaboration:
                    bool success = GenericStateToggle(GuiMode.Collaboration, _collaborationModeState.TrySetEnabled, true);
                    lastSelectionEvent = success ? _selectionState.LastSelectionEvent as EntitySelectionEventArgs : null;
                    return success;
            }

            return TryEnterGuiMode(mode);
        }

        /// <summary>
        /// Answers without changing anything. Default is always enterable and Restricted never. Any
        /// other mode needs a valid document, must not be current already, and must be available.
        /// Example: in Bim with a valid document, CanEnterGuiMode(Bim) is false while
        /// CanSetGuiMode(Bim) is true.
        /// </summary>
        public bool CanEnterGuiMode(GuiMode mode)
        {
            switch (mode)
            {
                case GuiMode.Default:       return true;
                case GuiMode.Restricted:    return false;
                default:                    return ValidDocumentOpen && GuiMode != mode && CanSetGuiMode(mode);
            }
        }

        /// <summary>
        /// The current mode is always settable, so leaving it never depends on its availability.
        /// Otherwise the target's IsAvailable decides; Default is always true and Restricted always
        /// false.
        /// </summary>
        private bool CanSetGuiMode(GuiMode mode)
        {
            return GuiMode == mode || mode switch
            {
                GuiMode.Default => true,
                GuiMode.Bim => _bimModeState.IsAvailable,
                GuiMode.Collaboration => _collaborationModeState.IsAvailable,
                GuiMode.ViewManagement => _viewManagementModeState.IsAvailable,
                GuiMode.VideoEditor => _videoEditorModeState.IsAvailable,
                GuiMode.AssetLibrary => _assetLibraryModeState.IsAvailable,
                GuiMode.SiteContext => _siteContextModeState.IsAvailable,
                GuiMode.Restricted => false,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Shared path for entering (isEnabled true) and leaving (false) a mode backed by a state
        /// object. In order: check CanSetGuiMode, disable the current mode's state with
        /// InternalResetGuiMode, call toggleMethod, then commit. Any step returning false stops the
        /// chain with false. When leaving, the mode committed is Default.
        /// </summary>
        private bool GenericStateToggle(GuiMode mode, Func<bool, bool> toggleMethod, bool isEnabled)
        {
            if (CanSetGuiMode(mode)
                && InternalResetGuiMode()
                && toggleMethod.Invoke(isEnabled))
            {
                if (TrySetGuiMode(isEnabled ? mode : GuiMode.Default))
                {
                    return true;
                }

                // A GuiModeChanging handler cancelled the commit, so the toggle is undone and, if
                // that works, the still-recorded GuiMode is re-enabled. Example: from
                // ViewManagement, entering Collaboration disables ViewManagement and enables
                // Collaboration. On cancel, Collaboration is disabled again and ViewManagement is
                // re-enabled, while GuiMode never changed.
                if (toggleMethod.Invoke(!isEnabled))
                {
                    InternalTryEnterGuiMode(GuiMode);
                }
            }
            return false;
        }

        /// <summary>
        /// Disables the state behind the current mode without changing GuiMode; TrySetGuiMode does
        /// that after the target toggle succeeds. Bim calls its state directly here, not through
        /// GenericStateToggle, so there is no recursion. Restricted throws NotSupportedException.
        /// </summary>
        private bool InternalResetGuiMode()
        {
            switch (GuiMode)
            {
                case GuiMode.Default:       return true;
                case GuiMode.Collaboration:  return _collaborationModeState.TrySetEnabled(false);
                case GuiMode.Bim:            return _bimModeState.TrySetEnabled(false);
                case GuiMode.VideoEditor:    return _videoEditorModeState.TrySetEnabled(false);
                case GuiMode.ViewManagement: return _viewManagementModeState.TrySetEnabled(false);
                case GuiMode.AssetLibrary:  return _assetLibraryModeState.TrySetEnabled(false);
                case GuiMode.SiteContext:    return _siteContextModeState.TrySetEnabled(false);
                case GuiMode.Restricted:     throw new NotSupportedException();
                default:                    throw new NotImplementedException();
            }
        }
        public bool HasExited { get; private set; }
        /// <summary>
        /// Only records the exit and notifies PropertyChanged listeners; GuiMode and the mode
        /// states are left as they are.
        /// </summary>
        public void Exit()
        {
            HasExited = true;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(HasExited)));
        }

        /// <summary>
        /// Starts in Default; in this class only TrySetGuiMode assigns it.
        /// </summary>
        public GuiMode GuiMode { get; protected set; } = GuiMode.Default;
        /// <summary>
        /// Commits a new mode value. Setting the current value returns true and raises no events.
        /// </summary>
        private bool TrySetGuiMode(GuiMode value)
        {
            if (GuiMode == value)
            {
                return true;
            }

            var oldGuiMode = GuiMode;

            var guiModeChangingEventArgs = new GuiModeChangingEventArgs(oldGuiMode, value);

            // Handlers are called one at a time with the same event args, so the first one that
            // sets Cancel stops the rest and the mode stays unchanged.
            if (GuiModeChanging?.GetInvocationList() is Delegate[] invocationList)
            {
                // Visible to ResetGuiMode while handlers run; the finally clears it even when a
                // handler throws or cancels.
                _pendingGuiMode = value;

                try
                {
                    foreach (EventHandler<GuiModeChangingEventArgs> handler in invocationList.Cast<EventHandler<GuiModeChangingEventArgs>>())
                    {
                        handler.Invoke(this, guiModeChangingEventArgs);

                        if (guiModeChangingEventArgs.Cancel)
                        {
                            return false;
                        }
                    }
                }
                finally
                {
                    _pendingGuiMode = null;
                }
            }

            GuiMode = value;

            // GuiModeChanged fires before PropertyChanged, and both fire only after GuiMode
            // already holds the new value.
            GuiModeChanged?.Invoke(this, new GuiModeChangedEventArgs(oldGuiMode, value));
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(GuiMode)));
            return true;
        }

        /// <summary>
        /// Reads the application's GuiMode, not the Bim state object's own IsEnabled.
        /// </summary>
        bool IBimModeApplicationState.IsEnabled =>
            GuiMode == GuiMode.Bim;
        bool IBimModeApplicationState.TrySetEnabled(bool isEnabled) =>
            GenericStateToggle(GuiMode.Bim, _bimModeState.TrySetEnabled, isEnabled);

        /// <summary>
        /// Wraps the plain TrySetEnabled. On success it returns the last selection event when that
        /// is an EntitySelectionEventArgs, otherwise null.
        /// </summary>
        bool IBimModeApplicationState.TrySetEnabled(bool isEnabled, out EntitySelectionEventArgs lastSelectionEvent)
        {
            var success = ((IBimModeApplicationState) this).TrySetEnabled(isEnabled);
            lastSelectionEvent = success ? _selectionState.LastSelectionEvent as EntitySelectionEventArgs : null;
            return success;
        }
    }
}
