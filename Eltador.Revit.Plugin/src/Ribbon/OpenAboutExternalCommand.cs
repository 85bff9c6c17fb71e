using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class OpenAboutExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public RevitAboutDialog RevitAboutDialog { get; set; } = null!;

	/// <summary>
	/// Opens the About dialog through its service.
	/// </summary>
	protected override async Task ExecuteAsync()
	{
		await RevitAboutDialog.RequestOpenAboutDialogAsync();
	}
}
