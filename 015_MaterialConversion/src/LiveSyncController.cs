/*
 * Keeps live updates paused while either of two flags is set and writes their OR into the viewer
 * state. A value change sets the suspension flag; a state change, or the viewer leaving the
 * running state, clears it. The host pause flag is set when a registered queue's host reports
 * anything but Running, and it is cleared after a document save, once the gate is idle and the
 * host reports Running.
 */
using System;

namespace MaterialConversion;

public class LiveSyncController : IToolHandle
{
	/// <summary>
	/// Pairs the controller with one render queue id; it can only set the host pause, never clear
	/// it.
	/// </summary>
	private sealed class PaneClosureContext
	{
		public LiveSyncController owner;

		public Guid queueId;

		internal void PauseIfQueueRegistered()
		{
			if (owner.refreshGate.IsRegistered(queueId))
			{
				if (owner.pluginApi.ShouldPauseLiveSync() != LiveSyncPauseState.Running)
				{
					owner.IsPausedByHost = true;
				}
			}
		}
	}

	private readonly IPluginApi pluginApi;

	private readonly CommandRouter dispatcher;

	private readonly Logger logger;

	private readonly IRefreshGate refreshGate;

	private readonly IObservableValue viewerState;

	private bool isSuspended;

	private bool isPausedByHost;

	public LiveSyncController(IObservableValue viewerState, IPluginApi pluginApi, CommandRouter dispatcher, Logger logger, IRefreshGate refreshGate, IDocumentLifecycle documentLifecycle, IChangeNotifier changeNotifier)
	{
		this.pluginApi = pluginApi;
		this.dispatcher = dispatcher;
		this.logger = logger;
		this.refreshGate = refreshGate;
		this.viewerState = viewerState;
		documentLifecycle.Saved += OnDocumentSaved;
		changeNotifier.StateChanged += OnStateChanged;
		changeNotifier.ValueChanged += OnValueChanged;
		this.viewerState.ValueChanged += OnViewerStateChanged;
	}

	private bool IsSuspended
	{
		get
		{
			return isSuspended;
		}
		set
		{
			isSuspended = value;
			UpdateViewerState();
		}
	}

	private bool IsPausedByHost
	{
		get
		{
			return isPausedByHost;
		}
		set
		{
			isPausedByHost = value;
			UpdateViewerState();
		}
	}

	/// <summary>
	/// The resume check is queued on the router rather than run inside the save handler.
	/// </summary>
	private void OnDocumentSaved(object sender, EventArgs e)
	{
		((ITaskRunner)dispatcher).Enqueue(ResumeIfAllowed);
	}

	private void OnValueChanged(object sender, EventArgs e)
	{
		IsSuspended = true;
	}

	private void OnStateChanged(object sender, EventArgs e)
	{
		IsSuspended = false;
	}

	/// <summary>
	/// Only a Running to not-Running transition clears suspension.
	/// </summary>
	private void OnViewerStateChanged(object sender, StateChangedEventArgs e)
	{
		if (!e.OldState.IsRunning)
		{
			return;
		}
		if (!e.NewState.IsRunning)
		{
			IsSuspended = false;
		}
	}

	private void UpdateViewerState()
	{
		viewerState.Subscribe(ApplyPauseState);
	}

	private void ResumeIfAllowed()
	{
		if (refreshGate.IsIdle())
		{
			if (pluginApi.ShouldPauseLiveSync() == LiveSyncPauseState.Running)
			{
				IsPausedByHost = false;
			}
		}
	}

	/// <summary>
	/// For example, with suspension false and host pause true, the result is paused.
	/// </summary>
	private void ApplyPauseState(ViewerState state)
	{
		state.IsLiveUpdatesPaused = IsSuspended || IsPausedByHost;
	}
}
