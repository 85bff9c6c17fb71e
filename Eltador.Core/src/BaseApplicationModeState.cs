/*
 * Base for a mode's state object: it tracks whether the mode is enabled and decides whether it may
 * switch. Availability comes from the active document, PreviewModeDisable subscribers can veto
 * disabling, and subclasses override OnTryEnable and OnTryDisable as hooks.
 */
using Eltador.Renderer;
using System;
using System.ComponentModel;

namespace Eltador
{
    public abstract class BaseApplicationModeState : ObservableObject, IApplicationModeState
    {
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private bool _isEnabled;
        public event EventHandler<CancelEventArgs> PreviewModeDisable;

        public abstract GuiMode GuiMode { get; }

        /// <summary>
        /// Needs a non-null, accessible source that supports embedded data; subclasses may override
        /// this.
        /// </summary>
        public virtual bool IsAvailable => _rendererActiveDocumentObserver.Source != null &&
                                                        _rendererActiveDocumentObserver.IsSourceAccessible == true &&
                                                        _rendererActiveDocumentObserver.Source?.SupportsEmbeddedData == true;

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => SetProperty(ref _isEnabled, value);
        }

        protected BaseApplicationModeState(IRendererActiveDocumentObserver rendererActiveDocumentObserver)
        {
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        }

        /// <summary>
        /// Clears IsEnabled directly, skipping the availability check, the veto and the hooks.
        /// </summary>
        protected void ResetState()
        {
            IsEnabled = false;
        }

        /// <summary>
        /// Asking for the current state succeeds at once, even when the mode is unavailable. The
        /// checks run in order, and IsEnabled changes only after all of them pass.
        /// </summary>
        public bool TrySetEnabled(bool enabled)
        {
            if (IsEnabled == enabled)
            {
                return true;
            }

            if (enabled && !IsAvailable)
            {
                return false;
            }
            // CheckCanModeBeDisabled returns true when a subscriber cancelled, so true here means
            // the disable is vetoed.
            if (!enabled && CheckCanModeBeDisabled())
            {
                return false;
            }
            if (!(enabled ? OnTryEnable() : OnTryDisable()))
            {
                return false;
            }

            IsEnabled = enabled;
            return true;
        }

        protected virtual bool OnTryEnable()
            => true;

        protected virtual bool OnTryDisable()
            => true;

        private bool CheckCanModeBeDisabled()
        {
            // All subscribers share one args object; the Cancel value left after the last handler
            // decides.
            var cancelArgs = new CancelEventArgs();
            PreviewModeDisable?.Invoke(this, cancelArgs);
            if (cancelArgs.Cancel)
            {
                return true;
            }
            return false;
        }
    }
}
