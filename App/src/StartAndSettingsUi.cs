/*
 * Builds the ribbon for starting Eltador and for pausing or resuming live updates, then adds a
 * Settings button to an existing "Views" panel. RegisterRibbon creates two panels: one holds the
 * start button and is shown before the engine runs, the other holds the pause and resume buttons
 * and is shown while it runs. A local refresh function sets which panel and which buttons are
 * visible from the engine's running flag, the current view and the live-updates setting. It runs
 * once during registration and is queued again whenever the engine starts or stops or the settings
 * or view target raise a property change. The command classes bind each button to the context type
 * it resolves.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
	[Journaling(JournalingMode.NoCommandData)]
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class LaunchCommand : ResolvingCommand<OpenRenderHost.CommandContext> { }

	/// <summary>
	/// User interface for starting Eltador and pausing or resuming live updates
	/// </summary>
	public class RibbonApplication : RibbonPluginBase
	{
		#region Fields and Constants
		private const string StartButtonText = "Start Eltador ...";
		private const string PauseLiveUpdatesToolTip = "You can disable live updates to speed up Revit. While live updates are disabled you can't change the current Eltador view.";
		private const string ResumeLiveUpdatesToolTip = "Reenable live updates. All changes since you paused live updates will be applied to Eltador.";
		private const string StartButtonName = "Start";
		private const string PauseLiveUpdatesText = "Pause\nLive Updates";
		private const string ResumeLiveUpdatesText = "Resume\nLive Updates";

		private readonly IViewTarget _viewTarget;
		private readonly IApiProvider _engine;
		private readonly IColorPalette _settings;

		#endregion

		/// <summary>
		/// Stores the dependencies that RegisterRibbon later subscribes to and reads when
		/// refreshing the buttons.
		/// </summary>
		public RibbonApplication(IApiProvider engine, IColorPalette settings, IViewTarget viewTarget)
		{
			_engine = engine;
			_settings = settings;
			_viewTarget = viewTarget;
		}

		/// <summary>
		///  Adds associated toolbar to Autodesk Revit.
		/// </summary>
		public override void RegisterRibbon(UIControlledApplication application, ICommandFactory commandFactory)
		{
			// Both panels are created up front and only their visibility is switched later. Giving
			// them the same title makes them appear as one "Eltador" panel whichever is showing.
			var ribbonTabNotStarted = application.CreateRibbonPanel(LookupText, "Start");
			var ribbonTabStarted = application.CreateRibbonPanel(LookupText, "Running");
			ribbonTabNotStarted.Title = ribbonTabStarted.Title = "Eltador ";

			var startButtonData = CreatePushButtonData(
				commandFactory.CreateCommand(typeof (StartEltadorCommand)), StartButtonName,
				StartButtonName, "Icon");
			var startButton = RibbonFactory.AddButtonOrPulldown(ribbonTabNotStarted, startButtonData, DefaultHelp,
				StartButtonText);

			// One command object backs both the pause and the resume button, so the two differ
			// only in name, text and tooltip. Which one the user sees is decided by
			// ChangeRibbonButton.
			var stopLiveUpdateButton = commandFactory.CreateCommand(typeof (LiveUpdatesCommand));

			var pauseLiveUpdatesButtonData = CreatePushButtonData(stopLiveUpdateButton, "PauseLiveUpdates",
				PauseLiveUpdatesText,
				"Icon");
			var pauseLiveUpdatesButton = RibbonFactory.AddButtonOrPulldown(ribbonTabStarted, pauseLiveUpdatesButtonData,
				DefaultHelp,
				PauseLiveUpdatesToolTip);

			var resumeLiveUpdatesButtonData = CreatePushButtonData(stopLiveUpdateButton, "ResumeLiveUpdates",
				ResumeLiveUpdatesText,
				"Icon");
			var resumeLiveUpdatesButton = RibbonFactory.AddButtonOrPulldown(ribbonTabStarted, resumeLiveUpdatesButtonData,
				DefaultHelp,
				ResumeLiveUpdatesToolTip);

			// Each handler queues the refresh through Dispatcher.InvokeAsync instead of calling it
			// inline. All four sources trigger the same full refresh, whatever property changed.
			_engine.EltadorStarted += (sender, args) => { Dispatcher.InvokeAsync(ChangeRibbonButton); };
			_engine.EltadorStopped += (sender, args) => { Dispatcher.InvokeAsync(ChangeRibbonButton); };
			_settings.PropertyChanged += (sender, args) => { Dispatcher.InvokeAsync(ChangeRibbonButton); };
			_viewTarget.PropertyChanged += (sender, args) => { Dispatcher.InvokeAsync(ChangeRibbonButton); };

			// The first refresh runs directly so the ribbon matches the current state before any
			// event has fired.
			ChangeRibbonButton();

			#region Implementation Details
			// The local function captures the panels and buttons created above, so the event
			// handlers can queue it without these being kept in fields.
			void ChangeRibbonButton()
			{
				var currentView = _viewTarget.CurrentView;

				// While the engine is not running, only the start panel is shown. The start button
				// is enabled only when a current view exists, and its tooltip then names the
				// document and the view.
				if (!_engine.IsRunning)
				{
					ribbonTabNotStarted.Visible = true;
					ribbonTabStarted.Visible = false;
					if (currentView != null)
					{
						startButton.ToolTip = GetViewName(currentView);
						startButton.Enabled = true;
					}
					else
					{
						startButton.ToolTip = "Eltador can not be started. Please open a 3D-perspective or isometric view.";
						startButton.Enabled = false;
					}

					// Returning early leaves the pause and resume buttons as they were, since
					// their panel is hidden anyway.
					return;
				}

				ribbonTabNotStarted.Visible = false;
				ribbonTabStarted.Visible = true;
				// Exactly one of the pause and resume buttons is visible: pause while live updates
				// are enabled, resume while they are disabled.
				if (_settings.LiveUpdatesEnabled)
				{
					pauseLiveUpdatesButton.Visible = true;
					resumeLiveUpdatesButton.Visible = false;
				}
				else
				{
					pauseLiveUpdatesButton.Visible = false;
					resumeLiveUpdatesButton.Visible = true;
				}
			}
			#endregion
		}

		/** private Helpers */

		private string GetViewName(View view) => "In Document: " + view.Document.Title + ", Perspective View: " + view.ViewName;
	}

	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	[Transaction(TransactionMode.Manual)]
	internal class LiveUpdatesCommand : ResolvingCommand<LiveUpdatesHost.LiveUpdatesContext> { }

	[Journaling(JournalingMode.NoCommandData)]
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	internal class StartEltadorCommand : ResolvingCommand<StartContext> { }

	[Regeneration(RegenerationOption.Manual)]
	[Transaction(TransactionMode.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	public class ViewSettingsCommand : ResolvingCommand<RibbonHost.SettingsContext> { }

	/// <summary>
	/// Ribbon UI for the view settings
	/// </summary>
	public class SettingsRibbonApplication : RibbonPluginBase
	{
		private readonly RibbonHost _ribbonHost;

		public SettingsRibbonApplication(RibbonHost ribbonHost)
		{
			_ribbonHost = ribbonHost;
		}

		public override void RegisterRibbon(UIControlledApplication application, ICommandFactory commandFactory)
		{
			// Single throws if there is no panel named "Views" under this tab, or more than one,
			// so that panel must already exist when this registration runs.
			var ribbonTabSingleSelection = application.GetRibbonPanels(LookupText).Single(
				panel => panel.Name == "Views");

			PushButton pushButton = CreateButton("Settings", _ribbonHost, ribbonTabSingleSelection, commandFactory.CreateCommand(typeof (ViewSettingsCommand)));
		}
	}
}
