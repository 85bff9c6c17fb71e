using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class OpenUploadsManagerExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public RevitUploadManagement RevitUploadManagement { get; set; } = null!;

	/// <summary>
	/// Opens the upload management dialog through its service.
	/// </summary>
	protected override async Task ExecuteAsync()
	{
		await RevitUploadManagement.RequestOpenUploadManagementDialogAsync();
	}
}
