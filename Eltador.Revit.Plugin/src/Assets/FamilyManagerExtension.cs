using Autodesk.Revit.DB;

using System.Linq;

namespace Eltador.Revit.Plugin.Assets
{
    public static class FamilyManagerExtension
    {
        /// <summary>
        /// Tries to retrieve family parameter by name.
        /// </summary>
        /// <returns>
        /// <see langword="true"></see> if found. If <see langword="false"/>, <paramref name="parameter"/> is <see langword="null"/>.
        /// </returns>
        public static bool TryGetParameter(this FamilyManager family, string name,
            out FamilyParameter parameter)
        {
            var parameters = family.GetParameters();
            // Names are compared exactly, and the first match is returned. Definition is
            // null-checked before its name is read.
            parameter = parameters.FirstOrDefault(p => p.Definition?.Name == name);
            return parameter != null;
        }
    }
}
