/*
 * Contract with a view-based Initialize, queries for element, filter and category graphics
 * overrides, and a check of whether a fill pattern id is solid.
 */
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.Views;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public interface IGraphicsOverrideProvider
    {
        void Initialize(View view);

        bool IsSolidFillPattern(ElementId patternId);
        OverrideGraphicSettings GetElementOverride(View view, ElementId elementId);
        OverrideGraphicSettings GetFilterOverride(ElementId elementId);
        OverrideGraphicSettings GetCategoryOverride(View view, Element element);
    }
}
