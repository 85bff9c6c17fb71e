using System;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;

namespace Eltador.Revit.Plugin.Ribbon;

/// <summary>
/// Opens the store through the license service.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
public class BuyEltadorExternalCommand : SimpleExternalBaseCommand
{
	[Dependency]
	public RevitLicense RevitLicense { get; set; } = null!;

	protected override async Task ExecuteAsync()
	{
		await RevitLicense.RequestOpenEltadorStoreAsync();
	}
}
