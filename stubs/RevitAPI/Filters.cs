// Stand-in for the Revit API (Autodesk.Revit.DB element filters and collectors), the host program's own library:
// collectors over a document's element list and filters that really test the elements (class, category, design
// option, bounding boxes, parameters, stored data), only the members the Eltador Revit plug-in calls.
namespace Autodesk.Revit.DB
{
    public class ElementFilter
    {
        protected ElementFilter(bool inverted = false) { Inverted = inverted; }

        public bool Inverted { get; }

        /// <summary>Whether an element passes: the kind's own test, turned round when the filter is inverted.</summary>
        public bool PassesFilter(Element element) => Test(element) != Inverted;

        protected virtual bool Test(Element element) => true;
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) { _elements = document.Elements.ToList(); }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            // An id that is not a view leaves the element list unfiltered here, unlike Revit,
            // which throws.
            var view = document.GetElement(viewId) as View;
            _elements = document.Elements
                .Where(e => e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == viewId)
                .Where(e => view == null || !e.IsHidden(view))
                .ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            // An empty id set gives an empty collector here, unlike Revit, which throws. Ids
            // missing from the document are dropped.
            _elements = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
        }

        public FilteredElementCollector OfClass(Type type) { _elements = _elements.Where(type.IsInstanceOfType).ToList(); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { _elements = _elements.Where(e => e.Category?.Id.IntegerValue == (int)category).ToList(); return this; }
        public FilteredElementCollector WherePasses(ElementFilter filter) { _elements = _elements.Where(filter.PassesFilter).ToList(); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _elements = _elements.Where(e => e is not ElementType).ToList(); return this; }
        public FilteredElementCollector WhereElementIsElementType() { _elements = _elements.Where(e => e is ElementType).ToList(); return this; }
        public FilteredElementCollector Excluding(ICollection<ElementId> ids)
        {
            var excluded = new HashSet<ElementId>(ids);
            _elements = _elements.Where(e => !excluded.Contains(e.Id)).ToList();
            return this;
        }
        public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();
        /// <summary>
        /// This stub reads out elements with no filter applied, unlike Revit, which throws when a
        /// collector with no filter is enumerated.
        /// </summary>
        public IList<Element> ToElements() => _elements.ToList();
        public Element FirstElement() => _elements.FirstOrDefault();
        public int GetElementCount() => _elements.Count();
        public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ElementQuickFilter : ElementFilter
    {
        protected ElementQuickFilter(bool inverted) : base(inverted) { }
    }

    public class ElementSlowFilter : ElementFilter
    {
        protected ElementSlowFilter(bool inverted) : base(inverted) { }
    }

    public class ElementLogicalFilter : ElementFilter
    {
        protected ElementLogicalFilter(IList<ElementFilter> filters) { Filters = filters.ToList(); }
        public IList<ElementFilter> Filters { get; }
    }

    public class ElementClassFilter : ElementQuickFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type, bool inverted = false) : base(inverted) { _type = type; }
        protected override bool Test(Element element) => _type.IsInstanceOfType(element);
    }

    public class ElementCategoryFilter : ElementQuickFilter
    {
        private readonly ElementId _categoryId;
        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted = false) : base(inverted) { _categoryId = categoryId; }
        protected override bool Test(Element element) => element.Category?.Id == _categoryId;
    }

    public class ElementMulticategoryFilter : ElementQuickFilter
    {
        private readonly HashSet<ElementId> _categoryIds;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted = false) : this(categories.Select(c => new ElementId(c)).ToList(), inverted) { }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted = false) : base(inverted) { _categoryIds = new HashSet<ElementId>(categoryIds); }
        protected override bool Test(Element element) => element.Category != null && _categoryIds.Contains(element.Category.Id);
    }

    public class ElementMulticlassFilter : ElementQuickFilter
    {
        private readonly IList<Type> _types;
        public ElementMulticlassFilter(IList<Type> types, bool inverted = false) : base(inverted) { _types = types; }
        protected override bool Test(Element element) => _types.Any(t => t.IsInstanceOfType(element));
    }

    public class ElementDesignOptionFilter : ElementQuickFilter
    {
        private readonly ElementId _designOptionId;
        public ElementDesignOptionFilter(ElementId designOptionId, bool inverted = false) : base(inverted) { _designOptionId = designOptionId; }
        protected override bool Test(Element element) => (element.DesignOption?.Id ?? ElementId.InvalidElementId) == _designOptionId;
    }

    public class BoundingBoxIntersectsFilter : ElementQuickFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted = false) : base(inverted) { _outline = outline; }
        protected override bool Test(Element element) =>
            element.get_BoundingBox(null) is { } box && _outline.Intersects(new Outline(box.Min, box.Max), 0);
    }

    public class BoundingBoxIsInsideFilter : ElementQuickFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIsInsideFilter(Outline outline, bool inverted = false) : base(inverted) { _outline = outline; }
        protected override bool Test(Element element) =>
            element.get_BoundingBox(null) is { } box && _outline.Contains(box.Min, 0) && _outline.Contains(box.Max, 0);
    }

    public class FamilyInstanceFilter : ElementQuickFilter
    {
        private readonly ElementId _symbolId;
        public FamilyInstanceFilter(Document document, ElementId familySymbolId) : base(false) { _symbolId = familySymbolId; }
        protected override bool Test(Element element) => element is FamilyInstance fi && fi.Symbol?.Id == _symbolId;
    }

    public class ExtensibleStorageFilter : ElementQuickFilter
    {
        private readonly Guid _schemaGuid;
        public ExtensibleStorageFilter(Guid schemaGuid) : base(false) { _schemaGuid = schemaGuid; }
        protected override bool Test(Element element) => element.GetEntitySchemaGuids().Contains(_schemaGuid);
    }

    /// <summary>Passes the elements whose bounding box overlaps the solid's (the stand-in does not cut solids).</summary>
    public class ElementIntersectsSolidFilter : ElementSlowFilter
    {
        private readonly Solid _solid;
        public ElementIntersectsSolidFilter(Solid solid, bool inverted = false) : base(inverted) { _solid = solid; }
        protected override bool Test(Element element)
        {
            var points = _solid.FaceList.SelectMany(f => f.Triangles).ToList();
            if (points.Count == 0 || element.get_BoundingBox(null) is not { } box) return false;
            var solidOutline = new Outline(
                new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)));
            return solidOutline.Intersects(new Outline(box.Min, box.Max), 0);
        }
    }

    public class ElementParameterFilter : ElementSlowFilter
    {
        private readonly FilterRule _rule;
        public ElementParameterFilter(FilterRule rule, bool inverted = false) : base(inverted) { _rule = rule; }
        protected override bool Test(Element element) => _rule.ElementPasses(element);
    }

    public class LogicalOrFilter : ElementLogicalFilter
    {
        public LogicalOrFilter(IList<ElementFilter> filters) : base(filters) { }
        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2) : base(new List<ElementFilter> { filter1, filter2 }) { }
        protected override bool Test(Element element) => Filters.Any(f => f.PassesFilter(element));
    }

    public class LogicalAndFilter : ElementLogicalFilter
    {
        public LogicalAndFilter(IList<ElementFilter> filters) : base(filters) { }
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) : base(new List<ElementFilter> { filter1, filter2 }) { }
        protected override bool Test(Element element) => Filters.All(f => f.PassesFilter(element));
    }

    public abstract class FilterRule
    {
        public abstract bool ElementPasses(Element element);
    }

    /// <summary>A rule on the value of the parameter the provider names: compares it with a given value.</summary>
    public abstract class FilterValueRule<T> : FilterRule
    {
        private readonly ParameterValueProvider _provider;
        private readonly FilterNumericRuleEvaluator _evaluator;
        private readonly T _value;

        protected FilterValueRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator, T value)
        {
            _provider = provider; _evaluator = evaluator; _value = value;
        }

        protected abstract int? Compare(Parameter parameter, T value);

        public override bool ElementPasses(Element element) =>
            _provider.GetParameter(element) is { HasValue: true } p && Compare(p, _value) is { } c && _evaluator.Evaluate(c);
    }

    public class FilterElementIdRule : FilterValueRule<ElementId>
    {
        public FilterElementIdRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator, ElementId value) : base(provider, evaluator, value) { }
        protected override int? Compare(Parameter parameter, ElementId value) => parameter.AsElementId().IntegerValue.CompareTo(value.IntegerValue);
    }

    public class FilterIntegerRule : FilterValueRule<int>
    {
        public FilterIntegerRule(ParameterValueProvider provider, FilterNumericRuleEvaluator evaluator, int value) : base(provider, evaluator, value) { }
        protected override int? Compare(Parameter parameter, int value) => parameter.AsInteger().CompareTo(value);
    }

    public abstract class FilterNumericRuleEvaluator
    {
        /// <summary>Whether a comparison result (parameter value against the rule's value) passes.</summary>
        public abstract bool Evaluate(int comparison);
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        public override bool Evaluate(int comparison) => comparison == 0;
    }

    public class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator
    {
        public override bool Evaluate(int comparison) => comparison >= 0;
    }

    public class FilterableValueProvider
    {
    }

    public class ParameterValueProvider : FilterableValueProvider
    {
        private readonly ElementId _parameterId;
        public ParameterValueProvider(ElementId parameterId) { _parameterId = parameterId; }
        internal Parameter GetParameter(Element element) => element.get_Parameter((BuiltInParameter)_parameterId.IntegerValue);
    }
}
