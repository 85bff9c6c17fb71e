/*
 * Returns the first family parameter whose definition name equals the given name; parameters with
 * a null Definition never match.
 */
using Autodesk.Revit.DB;
using System.Linq;

namespace Eltador.Revit.Plugin.EltadorAssets
{
	public static class FamilyManagerExtension
	{
		public static bool TryGetParameter(this FamilyManager family, string name, out FamilyParameter parameter)
		{
			System.Collections.Generic.IList<FamilyParameter> parameters = family.GetParameters();
			parameter = parameters.FirstOrDefault((FamilyParameter p) => p.Definition?.Name == name);
			return parameter != null;
		}
	}
}
