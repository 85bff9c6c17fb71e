using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.RenderingSync;
using Eltador.Gui;
using Eltador.Gui.Progress;
using Eltador.Renderer;

namespace Eltador.Proxy.Plugin
{
    /// <summary>
    /// The startup sequence behind a start request: instance state, driver, licence, renderer
    /// window, then the first export and live sync; and the renderer states handed on to the
    /// running rendering session.
    /// </summary>
    public partial class StartEltadorCommand
    {
        /// <summary>
        /// Runs the startup steps in their order. A failure releases a licence already taken, goes
        /// to the startup error handler and closes the progress dialog.
        /// </summary>
        private async Task StartupAsync(IProgressInfo progressDialog)
        {
            if (!IsEltadorInValidState())
            {
                progressDialog.Complete();
                ShowCantStartPopUp();
                return;
            }

            try
            {
                if (!IsValidDriverVersion(progressDialog))
                {
                    // Nothing is held yet, so there is nothing to release.
                    progressDialog.Complete();
                    return;
                }

                await SeizeLicenseAsync(progressDialog);

                if (!await StartEltadorAsync(progressDialog))
                {
                    ReleaseLicense(this, EventArgs.Empty);
                    progressDialog.Complete();
                    return;
                }

                // The export and its live sync are cancelled when the renderer stops.
                var stopped = new CancellationTokenSource();
                void CancelOnStop(object sender, EventArgs e)
                {
                    _instance.EltadorStopped -= CancelOnStop;
                    stopped.Cancel();
                }
                _instance.EltadorStopped += CancelOnStop;

                await FullUpdateAsync(stopped.Token, progressDialog);
            }
            catch (Exception ex)
            {
                ReleaseLicense(this, EventArgs.Empty);
                _startupErrorHandler.HandleStartupException(ex);
                progressDialog.Complete();
            }
        }

        /// <summary>
        /// Tells the rendering session whether the renderer is capturing (screenshot, video,
        /// panorama, export) and whether capturing is possible now.
        /// </summary>
        private void OnCurrentViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var session = _renderingSessionProvider.CurrentSession;
            if (session == null)
            {
                return;
            }

            var captureState = new CaptureState
            {
                IsCapturing = _apiCaptureState.State != CaptureStates.NotCapturing,
                CapturingAllowed = _apiCaptureState.IsAvailable
            };
            ForwardToSession(session.SetCaptureStateAsync(captureState), nameof(ICadRenderingSession.SetCaptureStateAsync));
        }

        /// <summary>
        /// Tells the rendering session how the user's live-update choice restricts it: enforced,
        /// switched off, or not restricted.
        /// </summary>
        private void OnUISettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var session = _renderingSessionProvider.CurrentSession;
            if (session == null)
            {
                return;
            }

            var restriction = _liveUpdatesState.AreLiveUpdatesEnforced
                                  ? LiveUpdatesRestriction.Enforced
                                  : _liveUpdatesState.AreLiveUpdatesRequested
                                      ? LiveUpdatesRestriction.None
                                      : LiveUpdatesRestriction.Disabled;
            ForwardToSession(session.SetLiveUpdatesRestrictionAsync(restriction), nameof(ICadRenderingSession.SetLiveUpdatesRestrictionAsync));
        }

        private async void ForwardToSession(Task call, string name)
        {
            try
            {
                await call;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, name + " failed");
            }
        }
    }
}
