/*
 * Drives a button command whose title, help text, icon and enabled state follow the viewer state,
 * the license state and the Sollavex view. The constructor subscribes to design-layer,
 * viewer-state, license and view-mode events, and each handler recomputes the button through
 * UpdateCommandState. Executing checks the current layer and the live-sync pause state on the
 * host's thread. A failed check shows a critical message box; otherwise the command awaits
 * _eltadorLink.Start().
 */
using System;
using System.Threading.Tasks;

using Eltador.Localization;

namespace MaterialConversion
{
	public class StartCommand : CommandBase
	{
		private readonly IEltadorLink _eltadorLink;
		private readonly IRefreshGate _browserFacade;
		private readonly IObservableValue _currentState;
		private readonly LicenseNotifier _passwordStore;
		private readonly CommandRouter _dispatcher;
		private readonly IPluginApi _sollavexAccess;
		public StartCommand(
			IEltadorLink eltadorLink,
			IRefreshGate browserFacade,
			IObservableValue currentState,
			LicenseNotifier passwordStore,
			CommandRouter dispatcher,
			IPluginApi sollavexAccess,
			DocumentStore documentStore)
			: base(CommandNames.StartEltadorToolId, EmbeddedStrings.ReadString(3912), CommandKind.Button, false)
		{
			_eltadorLink = eltadorLink;
			_browserFacade = browserFacade;
			_currentState = currentState;
			_passwordStore = passwordStore;
			_dispatcher = dispatcher;
			_sollavexAccess = sollavexAccess;

			documentStore.DesignLayerChanged += OnDesignLayerChanged;
			currentState.ValueChanged += OnCurrentStateChanged;
			passwordStore.LicenseStateChanged += OnLicenseStateChanged;
			_browserFacade.ViewModeChangeRequested += OnViewModeChangeRequested;

			// These first labels match the not-running case, and later events overwrite them.
			Title = Commands.Start_Title;
			HelpText = Commands.Start_HelpText;
			IconName = EmbeddedStrings.ReadString(3874);
		}

		private void UpdateCommandState()
		{
			UpdateCommandState(_currentState.Value, _passwordStore.CurrentLicenseState);

			UpdateActiveStatus(_currentState.Value);
		}

		private void UpdateCommandState(ViewerState eltadorCurrentState, LicenseState passwordStoreCurrentLicenseState)
		{
			// The branches are checked in priority order: a missing license first, then a viewer
			// that is not running, then missing view asset parameters, and only then the
			// live-updates labels.
			if (!passwordStoreCurrentLicenseState.IsFeatureStartEltadorAvailable)
			{
				Title = Commands.Start_Title;
				HelpText = Commands.Start_LicenseInvalid_HelpText;
				IconName = EmbeddedStrings.ReadString(3874);
			}
			else if (!eltadorCurrentState.IsRunning)
			{
				Title = Commands.Start_Title;
				HelpText = Commands.Start_HelpText;
				IconName = EmbeddedStrings.ReadString(3874);
			}
			else if (!_browserFacade.HasViewAssetParameters())
			{
				Title = Commands.Start_Update_Title;
				HelpText = Commands.Start_Update_HelpText;
				IconName = EmbeddedStrings.ReadString(3874);
			}
			else
			{
				// The actual behavior is handled by UpdateActiveStatus.
				if (eltadorCurrentState.IsLiveUpdatesEnabled)
				{
					Title = Commands.LiveUpdates_Disabled_Title;
					HelpText = Commands.LiveUpdates_Disable_HelpText;
					IconName = EmbeddedStrings.ReadString(3893);
				}
				else
				{
					Title = Commands.LiveUpdates_Enable_HelpText;
					HelpText = Commands.LiveUpdates_Enable_HelpText;
					IconName = EmbeddedStrings.ReadString(3874);
				}
			}
		}

		private void UpdateActiveStatus(ViewerState eltadorCurrentState)
		{
			if (!eltadorCurrentState.IsRunning)
			{
				// Is always enabled, as starting Eltador is always possible
				IsEnabled = true;
				return;
			}

			// While live updates are paused and view asset parameters exist, the button is
			// disabled; the capture and BIM-mode checks only matter in the other running cases.
			if (eltadorCurrentState.IsLiveUpdatesPaused && _browserFacade.HasViewAssetParameters())
			{
				IsEnabled = false;
				return;
			}
			
			// The button is disabled during captures.
			if (eltadorCurrentState.IsCapturing)
			{
				IsEnabled = false;
				return;
			}
		
			// We always disable the command if BIM Mode is active
			if (eltadorCurrentState.IsBimModeActive)
			{
				IsEnabled = false;
				return;
			}
	
			IsEnabled = true;
		}

		protected override async Task ExecuteAsync()
		{
			// Precedence reads this as (running && has parameters) || !IsStartPossible(), so
			// IsStartPossible and its message boxes are only evaluated when the session is not
			// already running with parameters.
			if (_currentState.Value.IsRunning && _browserFacade.HasViewAssetParameters() || !IsStartPossible())
			{
				// Short circuit for already running sessions or when the command can't be executed.
				return;
			}

			await _eltadorLink.Start();
		}

		private bool IsStartPossible()
		{
			// The layer check runs first and returns early, so a single attempt shows at most one
			// error message.
			if (!IsDesignLayerActive())
			{
				return false;
			}

			return ArePrerequisitesMet();
		}

		private bool IsDesignLayerActive()
		{
			// Sollavex calls go through SollavexInvoke so they run on the host's thread.
			var result = ((ITaskRunner)_dispatcher).SollavexInvoke(() => _sollavexAccess.GetCurrentLayerType());

			// A layer type of SamplingQuality.Medium blocks the start and shows the
			// select-design-layer message.
			if (result == SamplingQuality.Medium)
			{
				ShowMessage(Eltador.Localization.Sollavex.Start_SelectDesignLayer_Body);

				return false;
			}

			return true;
		}

		private bool ArePrerequisitesMet()
		{
			var shouldPauseLiveSync = ((ITaskRunner)_dispatcher).SollavexInvoke(() => _sollavexAccess.ShouldPauseLiveSync());
			// Paused and Pending each block the start with their own message, and any other value
			// lets it go ahead.
			if (shouldPauseLiveSync == LiveSyncPauseState.Paused)
			{
				ShowMessage(Eltador.Localization.Sollavex.Start_In2DView_Body);

				return false;
			}

			if (shouldPauseLiveSync == LiveSyncPauseState.Pending)
			{
				ShowMessage(Eltador.Localization.Sollavex.Start_NotInUnifiedView_Body);

				return false;
			}

			return true;
		}

		private void ShowMessage(String message)
		{
			((ITaskRunner)_dispatcher).SollavexInvoke(() =>
			{
				// The command title is put in front of the body, so the message reads as "<title>
				// <message>".
				_sollavexAccess.ShowMessageBoxCritical(Commands.Shared_GenericError_Title, Commands.Start_Title + " " + message);
			});
		}

		private Task OnDesignLayerChanged(object sender, ChangeEventArgs e)
		{
			UpdateCommandState();
			// The handler finishes its work synchronously, so it returns an already completed
			// task.
			return Task.FromResult(0);
		}

		private void OnCurrentStateChanged(object sender, StateChangedEventArgs e)
		{
			UpdateCommandState();
		}

		private void OnLicenseStateChanged(object sender, LicenseState e)
		{
			UpdateCommandState();
		}

		private void OnViewModeChangeRequested(object sender, EventArgs e)
		{
			UpdateCommandState();
		}
	}
}
