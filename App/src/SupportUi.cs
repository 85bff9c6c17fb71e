/*
 * Creates two "Advanced" panels under the same tab, each holding a Support button that runs
 * ToggleLiveUpdatesCommand, and shows only one of them at a time. Which panel shows follows the
 * controller's checked state. A refresh runs once at registration and is queued again when the
 * controller reports an "IsRunning" change.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
	/// <summary>
	/// Ribbon UI whose panels follow the live updates toggle
	/// </summary>
	internal class LiveUpdateRibbonApplication : RibbonPluginBase
	{
		private readonly LiveUpdateController _controller;

		public LiveUpdateRibbonApplication(LiveUpdateController controller)
		{
			_controller = controller;
		}

		#region RibbonPluginBase Members
		public override void RegisterRibbon(UIControlledApplication application, ICommandFactory commandFactory)
		{
			var ribbonTabSingleSelection = application.CreateRibbonPanel(LookupText, "Advanced");
			var ribbonTab2 = application.CreateRibbonPanel(LookupText, "AdvancedActive");
			// Both panels share the title "Advanced", so switching between them looks like a
			// single panel to the user.
			ribbonTabSingleSelection.Title = ribbonTab2.Title = "Advanced";

			var supportButtonData = CreatePushButtonData(commandFactory.CreateCommand(typeof (ToggleLiveUpdatesCommand)), "SetupSupport", "Support", "Icon");
			RibbonItem pushButton = RibbonFactory.AddButtonOrPulldown(ribbonTabSingleSelection, supportButtonData, DefaultHelp, "Eltador support");

			var activeButtonData = CreatePushButtonData(commandFactory.CreateCommand(typeof (ToggleLiveUpdatesCommand)), "SetupSupport", "Support", "Icon");
			RibbonItem activeButton = RibbonFactory.AddButtonOrPulldown(ribbonTab2, activeButtonData, DefaultHelp, "Eltador support");

			((IViewOverrides)_controller).PropertyChanged += (sender, args) =>
			{
				// Property changes under any other name are ignored, so the panels change only
				// when "IsRunning" is reported.
				if (args.PropertyName == "IsRunning")
				{
					Dispatcher.InvokeAsync(ChangeRibbonButton);
				}
			};

			ChangeRibbonButton();
			#region internal void
			void ChangeRibbonButton()
			{
				// An unchecked state shows the "Advanced" panel and a checked state shows
				// "AdvancedActive".
				bool status = ((IToggle<LiveUpdateController.ToggleItem>)_controller).IsChecked;
				ribbonTabSingleSelection.Visible = !status;
				ribbonTab2.Visible = status;
			}
			#endregion
		}
		#endregion
	}

	/// <summary>
	/// This command declares a ReadOnly transaction mode, unlike the Manual mode of the other
	/// commands.
	/// </summary>
	[Transaction(TransactionMode.ReadOnly)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	internal class ToggleLiveUpdatesCommand : ResolvingCommand<LiveUpdateController.ToggleItem> { }
}
