using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.Ribbon;

/// <summary>
/// Keeps the command enabled in every context, including with no document open.
/// </summary>
public class AlwaysVisibleExternalCommandAvailability : IExternalCommandAvailability
{
	public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
	{
		return true;
	}
}
