using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
internal class OpenGeneralSettingsExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public RevitSettings RevitSettings { get; set; } = null!;

	/// <summary>
	/// Opens the general settings dialog through its service.
	/// </summary>
	protected override async Task ExecuteAsync()
	{
		await RevitSettings.RequestOpenGeneralSettingsDialogAsync();
	}
}
