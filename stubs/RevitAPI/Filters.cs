// Stand-in for the Revit API (Autodesk.Revit.DB), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public class ElementFilter
    {
        /// <summary>Whether an element passes; the plain filter lets all through, the kinds below narrow it.</summary>
        public virtual bool PassesFilter(Element element) => true;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) { _elements = document.Elements.ToList(); }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            _elements = document.Elements.Where(e => e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            _elements = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        public FilteredElementCollector OfClass(Type type) { _elements = _elements.Where(type.IsInstanceOfType).ToList(); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { _elements = _elements.Where(e => e.Category?.Id.IntegerValue == (int)category).ToList(); return this; }
        public FilteredElementCollector WherePasses(ElementFilter filter) { _elements = _elements.Where(filter.PassesFilter).ToList(); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _elements = _elements.Where(e => e is not ElementType).ToList(); return this; }
        public FilteredElementCollector WhereElementIsElementType() { _elements = _elements.Where(e => e is ElementType).ToList(); return this; }
        public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();
        public IList<Element> ToElements() => _elements.ToList();
        public Element FirstElement() => _elements.FirstOrDefault();
        public int GetElementCount() => _elements.Count();
        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementQuickFilter : ElementFilter
    {
    }

    public class ElementSlowFilter : ElementFilter
    {
    }

    public class ElementLogicalFilter : ElementFilter
    {
    }

    public class ElementClassFilter : ElementQuickFilter
    {
    }

    public class ElementCategoryFilter : ElementQuickFilter
    {
    }

    public class ElementMulticategoryFilter : ElementQuickFilter
    {
    }

    public class ElementMulticlassFilter : ElementQuickFilter
    {
    }

    public class ElementDesignOptionFilter : ElementQuickFilter
    {
    }

    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
    }

    public class BoundingBoxIsInsideFilter : ElementQuickFilter
    {
    }

    public class FamilyInstanceFilter : ElementQuickFilter
    {
    }

    public class ExtensibleStorageFilter : ElementQuickFilter
    {
    }

    public class ElementIntersectsSolidFilter : ElementSlowFilter
    {
    }

    public class ElementParameterFilter : ElementSlowFilter
    {
    }

    public class LogicalOrFilter : ElementLogicalFilter
    {
    }

    public class LogicalAndFilter : ElementLogicalFilter
    {
    }

    public class FilterRule
    {
    }

    public class FilterElementIdRule : FilterRule
    {
    }

    public class FilterIntegerRule : FilterRule
    {
    }

    public class FilterNumericRuleEvaluator
    {
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
    }

    public class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator
    {
    }

    public class FilterableValueProvider
    {
    }

    public class ParameterValueProvider : FilterableValueProvider
    {
    }
}
