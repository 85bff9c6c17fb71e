using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class OpenAssetLibraryBrowserExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public RevitAssets RevitAssets { get; set; } = null!;

	/// <summary>
	/// Opens the asset library through the assets service.
	/// </summary>
	protected override async Task ExecuteAsync()
	{
		await RevitAssets.RequestOpenAssetLibraryAsync();
	}
}
