using System;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

/// <summary>
/// Toggles camera sync and always turns live camera off, so the two modes are never both enabled by
/// this command.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class EnableOrDisableCameraSyncCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public CurrentRenderingStateProvider RenderingStateProvider { get; set; } = null!;

	protected override void Execute(IServiceProvider serviceProvider)
	{
		var currentState = RenderingStateProvider.CurrentState;
		RenderingStateProvider.CurrentState = currentState with
		{
			IsCameraSyncEnabled = !currentState.IsCameraSyncEnabled,
			IsLiveCameraEnabled = false
		};
	}
}
