using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class OpenFeedbackExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public RevitFeedbackDialog RevitFeedbackDialog { get; set; } = null!;

	/// <summary>
	/// Opens the feedback dialog through its service.
	/// </summary>
	protected override async Task ExecuteAsync()
	{
		await RevitFeedbackDialog.RequestOpenFeedbackDialogAsync();
	}
}
