using System;
using Autodesk.Revit.Attributes;
using Eltador.Async;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class EnableOrDisableLiveUpdatesExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public CurrentRenderingStateProvider RenderingStateProvider { get; set; } = null!;

	[Dependency]
	public ISynchronizedEventQueue EventQueue { get; set; } = null!;

	/// <summary>
	/// Has no effect while rendering is not running. The viewport is told the new requested value
	/// read back from the provider after the update.
	/// </summary>
	protected override void Execute(IServiceProvider serviceProvider)
	{
		var currentState = RenderingStateProvider.CurrentState;
		if (currentState.IsRunning)
		{
			RenderingStateProvider.CurrentState = currentState with
			{
				AreLiveUpdatesRequested = !currentState.AreLiveUpdatesRequested
			};
			currentState.LiveViewport?.SetAreLiveUpdatesRequested(EventQueue, RenderingStateProvider.CurrentState.AreLiveUpdatesRequested);
		}
	}
}
