/*
 * Sends Sollavex cameras to the live viewport after converting each one through the
 * camera-transform provider. A camera is sent while camera sync is enabled, and the first one is
 * always sent; each received camera is kept in _lastCamera. When the sync flag changes, the kept
 * camera is sent again. A view-mode change with no active render queue clears it, and event
 * handlers attached in the constructor are removed on managed disposal.
 */
using System;

using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// Sends the Sollavex camera to the live viewport and keeps the last one so it can be
	/// re-sent when sync is switched on.
	/// </summary>
	public sealed class CameraSyncController : DisposableBase, ICameraReceiver
	{
		private readonly ICameraTransforms _cameraProvider;
		private readonly Logger _logger;
		private readonly IRefreshGate _browserFacade;
		private readonly IUpdatable _sollavexAccess;
		private readonly IObservableValue _eltadorLink;

		private SollavexCamera? _lastCamera;

		public CameraSyncController(ICameraTransforms cameraProvider, IRefreshGate browserFacade, IUpdatable sollavexAccess, IObservableValue eltadorLink, Logger logger)
		{
			_cameraProvider = cameraProvider;
			_browserFacade = browserFacade;
			_sollavexAccess = sollavexAccess;
			_eltadorLink = eltadorLink;
			_logger = logger;

			SubscribeToEvents();
		}

		public void ReceiveCamera(Guid renderQueueId, SollavexCamera camera)
		{
			// A null _lastCamera means nothing has been kept since construction or since it was
			// cleared, so this camera is sent even with sync off.
			if (_eltadorLink.Value.IsCameraSyncEnabled || _lastCamera == null)
			{
				SynchronizeSollavexCamera(camera);
			}

			_lastCamera = camera;
		}

		internal void SetPendingCamera(SollavexCamera? camera)
		{
			_lastCamera = camera;
		}

		private void OnCameraSyncChanged(object sender, StateChangedEventArgs eventArgs)
		{
			var newState = eventArgs.NewState;
			// Every state change raises this event, but only a change in the sync flag itself
			// causes a resend, in either direction.
			if (_lastCamera == null || eventArgs.OldState.IsCameraSyncEnabled == newState.IsCameraSyncEnabled)
			{
				return;
			}

			var lastCamera = _lastCamera.Value;
			SynchronizeSollavexCamera(lastCamera);
		}

		private void OnViewModeChangeRequested(object sender, EventArgs e)
		{
			if (_browserFacade.ActiveRenderQueue == null)
			{
				// Clearing the kept camera makes the next ReceiveCamera call send its camera
				// regardless of the sync flag.
				_lastCamera = null;

				return;
			}

			_sollavexAccess.Update();
		}

		private void SynchronizeSollavexCamera(SollavexCamera camera)
		{
			var renderingCamera = _cameraProvider.GetPosition(camera);
			// With no live viewport the update is skipped, while ReceiveCamera still keeps the
			// camera for a later resend.
			_eltadorLink.Value.LiveViewport?.SendCameraUpdate(renderingCamera);
		}

		private void SubscribeToEvents()
		{
			_eltadorLink.ValueChanged += OnCameraSyncChanged;
			_browserFacade.ViewModeChangeRequested += OnViewModeChangeRequested;
		}

		private void UnSubscribeToEvents()
		{
			_eltadorLink.ValueChanged -= OnCameraSyncChanged;
			_browserFacade.ViewModeChangeRequested -= OnViewModeChangeRequested;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (!disposing)
			{
				return;
			}

			UnSubscribeToEvents();
		}
	}
}
