/*
 * Narrows a collector to element instances, not types, whose integer parameter with a fixed
 * built-in id is zero or greater.
 */
using Autodesk.Revit.DB;
using Element = Autodesk.Revit.DB.Element;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public static class FilteredElementCollectorExtensions
    {
        public static FilteredElementCollector WhereIsDecal(this FilteredElementCollector collector)
        {
            // The rule compares the parameter's integer value with 0 using greater-or-equal.
            var filterRule = new FilterIntegerRule(new ParameterValueProvider(new ElementId(unchecked((BuiltInParameter)(-1012813)))), new FilterNumericGreaterOrEqual(), 0);
            return collector.WhereElementIsNotElementType().WherePasses(new ElementParameterFilter(filterRule));
        }
    }
}
