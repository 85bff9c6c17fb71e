using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.Ribbon;

/// <summary>
/// Does nothing and reports success.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
[Journaling(JournalingMode.NoCommandData)]
internal class DummyExternalCommand : IExternalCommand
{
	public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements)
	{
		return Autodesk.Revit.UI.Result.Succeeded;
	}
}
