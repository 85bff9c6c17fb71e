/*
 * Adds a ViewsManager button, backed by OpenViewerCommand, to an existing panel named "Views". It
 * also declares the viewport and viewer command classes that bind to their context types.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;

namespace App
{
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	[Transaction(TransactionMode.Manual)]
	internal class ViewportCommand : ResolvingCommand<ViewportHost.ViewportContext> { }

	/// <summary>
	/// Ribbon UI for the Views Manager
	/// </summary>
	public class ViewerRibbonApplication : RibbonPluginBase
	{
		#region Fields and Constants
		private readonly EltadorViewButton _viewButton;
		#endregion

		public ViewerRibbonApplication(EltadorViewButton viewButton)
		{
			_viewButton = viewButton;
		}

		#region RibbonPluginBase Members
		public override void RegisterRibbon(UIControlledApplication application, ICommandFactory commandFactory)
		{
			// Single throws unless exactly one panel named "Views" exists under this tab, so that
			// panel must be created before this registration runs.
			var ribbonTabSingleSelection = application.GetRibbonPanels(LookupText).Single(
				panel => panel.Name == "Views");

			PushButton pushButton = CreateButton("ViewsManager", _viewButton, ribbonTabSingleSelection, commandFactory.CreateCommand(typeof (OpenViewerCommand)));
		}
		#endregion
	}

	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	internal class OpenViewerCommand : ResolvingCommand<EltadorViewButton.ViewCreateCommand> { }
}
