/*
 * Decides whether the host application should follow the camera. Sync is on only when it has been
 * requested, no capture process blocks it (the capture state is available or only taking a
 * screenshot), and no view export is running. The export manager is resolved lazily and only
 * consulted once the first two conditions hold.
 */
using JetBrains.Annotations;
using System;
using Eltador.ViewManagement;

namespace Eltador.Renderer;

public class CameraSyncState : ObservableObject, ICameraSyncState
{
	private readonly ApiCaptureState _apiCaptureState;

	private readonly Lazy<IViewExportManager> _viewExportManager;

	private bool _syncHostAppToEltadorRequested;

	private bool NoSyncBlockingCaptureProcessRunning
	{
		get
		{
			if (!_apiCaptureState.IsAvailable)
			{
				return _apiCaptureState.State == CaptureStates.CaptureScreenshot;
			}
			return true;
		}
	}

	public bool SyncHostAppToEltador
	{
		get
		{
			if (_syncHostAppToEltadorRequested && NoSyncBlockingCaptureProcessRunning)
			{
				return !_viewExportManager.Value.IsExportInProgress;
			}
			return false;
		}
	}

	public bool SyncHostAppToEltadorRequested
	{
		get
		{
			return _syncHostAppToEltadorRequested;
		}
		set
		{
			// Raises the derived property only when the request actually changed.
			if (SetProperty(ref _syncHostAppToEltadorRequested, value, "SyncHostAppToEltadorRequested"))
			{
				RaisePropertyChanged("SyncHostAppToEltador");
			}
		}
	}

	[UsedImplicitly]
	public CameraSyncState(ApiCaptureState apiCaptureState, Lazy<IViewExportManager> viewExportManager)
	{
		_apiCaptureState = apiCaptureState;
		_viewExportManager = viewExportManager;
		// Every capture-state change may alter SyncHostAppToEltador, so it is raised for any
		// property.
		_apiCaptureState.PropertyChanged += delegate
		{
			RaisePropertyChanged("SyncHostAppToEltador");
		};
	}
}
