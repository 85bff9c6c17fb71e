using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class OpenMaterialEditorExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public MaterialEditor.RevitMaterials RevitMaterials { get; set; } = null!;

	/// <summary>
	/// Opens the material editor through the materials service.
	/// </summary>
	protected override async Task ExecuteAsync()
	{
		await this.RevitMaterials.RequestOpenMaterialEditorAsync();
	}
}
