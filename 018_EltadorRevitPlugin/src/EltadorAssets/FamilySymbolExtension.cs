/*
 * Finds a symbol parameter by name and reads it as a string, treating a missing parameter or one
 * without a value as absent.
 */
using Autodesk.Revit.DB;
using System.Linq;

namespace Eltador.Revit.Plugin.EltadorAssets
{
	public static class FamilySymbolExtension
	{
		public static bool TryGetParameterValue(this FamilySymbol element, string name, out string value)
		{
			if (element.TryGetParameter(name, out Parameter parameter) && parameter?.HasValue == true)
			{
				value = parameter.AsString();
				return true;
			}
			value = null;
			return false;
		}

		public static bool TryGetParameter(this FamilySymbol element, string name, out Parameter parameter)
		{
			System.Collections.Generic.IList<Parameter> parameters = element.GetParameters(name);
			// When several parameters share the name, the first one returned by GetParameters is
			// used.
			parameter = parameters.FirstOrDefault();
			return parameter != null;
		}
	}
}
