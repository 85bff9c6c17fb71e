using Autodesk.Revit.DB;

using System.Linq;

namespace Eltador.Revit.Plugin.Assets
{
    public static class FamilySymbolExtension
    {
        /// <summary>
        /// Returns parameter value as string if parameter does exist and has a value.
        /// </summary>
        /// <returns>True if parameter is found and has a value; otherwise, false.</returns>
        public static bool TryGetParameterValue(this FamilySymbol element, string name, out string value)
        {
            // A parameter that exists but has no value counts as not found, and value is then
            // null.
            if (element.TryGetParameter(name, out Parameter parameter) &&
                parameter?.HasValue == true)
            {
                value = parameter.AsString();
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Returns first parameter matching the desired name.
        /// </summary>
        public static bool TryGetParameter(this FamilySymbol element, string name, out Parameter parameter)
        {
            var parameters = element.GetParameters(name);
            // When several parameters share the name, the first one returned by GetParameters
            // wins.
            parameter = parameters.FirstOrDefault();
            return parameter != null;
        }
    }
}
