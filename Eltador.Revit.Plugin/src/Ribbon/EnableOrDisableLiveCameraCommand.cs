using System;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

/// <summary>
/// Toggles live camera and always turns camera sync off, so the two modes are never both enabled by
/// this command.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class EnableOrDisableLiveCameraCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public CurrentRenderingStateProvider RenderingStateProvider { get; set; } = null!;

	protected override void Execute(IServiceProvider serviceProvider)
	{
		var currentState = RenderingStateProvider.CurrentState;
		RenderingStateProvider.CurrentState = currentState with
		{
			IsLiveCameraEnabled = !currentState.IsLiveCameraEnabled,
			IsCameraSyncEnabled = false
		};
	}
}
