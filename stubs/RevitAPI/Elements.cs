// Stand-in for the Revit API (Autodesk.Revit.DB elements), the host program's own library: only the members the
// Eltador Revit plug-in calls, holding plain state (parameters, geometry, location) so the plug-in can run without Revit.
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();

        public Document Document { get; internal set; }
        public ElementId Id { get; set; }
        public string UniqueId { get; set; } = Guid.NewGuid().ToString();
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public bool IsValidObject => Document == null || Document.GetElement(Id) == this;
        public Location Location { get; set; }
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;
        public DesignOption DesignOption { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The element's geometry, as the host would tessellate it.</summary>
        public GeometryElement Geometry { get; set; }

        public List<Parameter> ParameterList { get; } = new List<Parameter>();
        public ParameterSet Parameters => new ParameterSet(ParameterList);
        public ParameterMap ParametersMap => new ParameterMap(ParameterList);

        public GeometryElement get_Geometry(Options options) => Geometry;
        public Parameter get_Parameter(BuiltInParameter parameter) => LookupParameter(parameter.ToString());
        public Parameter get_Parameter(Guid guid) => LookupParameter(guid.ToString());
        public Parameter LookupParameter(string name) => ParameterList.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => ParameterList.Where(p => p.Definition.Name == name).ToList();
        public ElementId GetTypeId() => TypeId;
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference.GeometryObject ?? Geometry?.FirstOrDefault<GeometryObject>();

        /// <summary>Hidden in the view: by its own id or by its category.</summary>
        public bool IsHidden(View view) => view != null && view.IsElementHidden(this);
        public bool CanBeHidden(View view) => this is not View && Category?.AllowsVisibilityControl != false;

        /// <summary>The box around the element's geometry (model space), or null without geometry.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => Geometry?.GetBoundingBox() is { } box && this is Instance instance
            ? BoundingBoxXYZ.Around(new[] { box.Min, box.Max }.Select(instance.Transform.OfPoint))
            : Geometry?.GetBoundingBox();

        public Entity GetEntity(Schema schema) => _entities.TryGetValue(schema.GUID, out var e) ? e : new Entity();
        public void SetEntity(Entity entity)
        {
            _entities[entity.Schema.GUID] = entity;
            Document?.Modified.Add(Id);
        }
        public bool DeleteEntity(Schema schema) => _entities.Remove(schema.GUID);
        public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;
        public ParameterSet(List<Parameter> items) { _items = items; }
        public int Size => _items.Count;
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParameterMap : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;
        public ParameterMap(List<Parameter> items) { _items = items; }
        public int Size => _items.Count;
        public bool Contains(string name) => _items.Any(p => p.Definition.Name == name);
        public Parameter this[string name] => _items.FirstOrDefault(p => p.Definition.Name == name);
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Location
    {
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; set; }
        public double Rotation { get; set; }
        public bool Move(XYZ translation) { Point += translation; return true; }
        public bool Rotate(Line axis, double angle) { Rotation += angle; return true; }
    }

    public class ElementType : Element
    {
        public string FamilyName { get; set; } = "";
    }

    public class InsertableObject : ElementType
    {
    }

    public class FamilySymbol : InsertableObject
    {
        public Family Family { get; set; }
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
        public ElementType Duplicate(string name) => Document.AddElement(new FamilySymbol { Name = name, Family = Family, FamilyName = FamilyName });
    }

    public class Instance : Element
    {
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTransform() => Transform;
        public Transform GetTotalTransform() => Transform;
    }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol { get; set; }
        public Element Host { get; set; }
        public bool FacingFlipped { get; set; }
        public bool HandFlipped { get; set; }
        public bool HasModifiedGeometry() => false;
        public bool HasPhases() => CreatedPhaseId != ElementId.InvalidElementId;
        /// <summary>The light source of a light fixture, which the custom export reports as a light node.</summary>
        public Asset LightAsset { get; set; }
        /// <summary>The RPC content of an RPC family, which the custom export reports as an RPC node.</summary>
        public Asset RpcAsset { get; set; }
    }

    public class AnnotationSymbol : FamilyInstance
    {
    }

    public class RevitLinkInstance : Instance
    {
        public Document LinkDocument { get; set; }
        public Document GetLinkDocument() => LinkDocument;
    }

    public class Family : Element
    {
        internal Document FamilyDocument { get; set; }
        internal List<ElementId> SymbolIds { get; } = new List<ElementId>();
        /// <summary>The family's instance parameters (text): a family file of this stand-in lists their names, one a line.</summary>
        internal List<string> InstanceParameterNames { get; } = new List<string>();
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(SymbolIds);
        public bool IsEditable => true;
    }

    public class Material : Element
    {
        public Color Color { get; set; } = new Color(128, 128, 128);
        public int Transparency { get; set; }
        public ElementId AppearanceAssetId { get; set; } = ElementId.InvalidElementId;
        public static ElementId Create(Document document, string name) => document.AddElement(new Material { Name = name }).Id;
    }

    public class DataStorage : Element
    {
        public static DataStorage Create(Document document) => document.AddElement(new DataStorage());
    }

    public class AppearanceAssetElement : Element
    {
        public Asset RenderingAsset { get; set; }
        public Asset GetRenderingAsset() => RenderingAsset;
        public void SetRenderingAsset(Asset asset) => RenderingAsset = asset;
        public static AppearanceAssetElement Create(Document document, string name, Asset asset) =>
            document.AddElement(new AppearanceAssetElement { Name = name, RenderingAsset = asset });
    }

    public class PropertySetElement : Element
    {
    }

    public class DesignOption : Element
    {
        public bool IsPrimary { get; set; }
        public static ElementId GetActiveDesignOptionId(Document document) =>
            document.Elements.OfType<DesignOption>().FirstOrDefault(o => o.IsPrimary)?.Id ?? ElementId.InvalidElementId;
    }

    public class Level : Element
    {
        public double Elevation { get; set; }
    }

    public class Phase : Element
    {
    }

    public class GraphicsStyle : Element
    {
    }

    public class FillPatternElement : Element
    {
        public FillPattern FillPattern { get; set; } = new FillPattern();
        public FillPattern GetFillPattern() => FillPattern;
    }

    public class FillPattern
    {
        public bool IsSolidFill { get; set; }
    }

    public class LinePatternElement : Element
    {
    }

    public class FilterElement : Element
    {
    }

    public class ParameterFilterElement : FilterElement
    {
        public List<ElementId> Categories { get; } = new List<ElementId>();
        public ICollection<ElementId> GetCategories() => Categories;
        public ElementFilter ElementFilter { get; set; }
        public ElementFilter GetElementFilter() => ElementFilter;
    }

    public class SelectionFilterElement : FilterElement
    {
        public List<ElementId> ElementIds { get; } = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => ElementIds;
    }

    public class SketchBase : Element
    {
    }

    public class SketchPlane : Element
    {
        public Plane Plane { get; set; }
        public Plane GetPlane() => Plane;
        public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane { Plane = plane });
    }

    public class SunAndShadowSettings : Element
    {
        public SunAndShadowType SunAndShadowType { get; set; } = SunAndShadowType.StillImage;
        public double Altitude { get; set; } = Math.PI / 4;
        public double Azimuth { get; set; } = Math.PI;
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double TimeZone { get; set; }
        public bool UsesDST { get; set; }
        public bool RelativeToView { get; set; }
        public bool UsesGroundPlane { get; set; }
        public bool SharesSettings { get; set; }
        public bool Visible { get; set; } = true;
        public double ActiveFrame { get; set; } = 1;
        public DateTime StartDateAndTime { get; set; } = new DateTime(2020, 6, 21, 12, 0, 0, DateTimeKind.Utc);
        public DateTime ActiveFrameTime => StartDateAndTime;
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; } = ViewFamily.ThreeDimensional;
    }

    public class MEPSystemType : ElementType
    {
    }

    public class Wall : Element
    {
        public ElementId StackedWallOwnerId { get; set; } = ElementId.InvalidElementId;
    }

    public class ReferencePoint : Element
    {
    }

    public class IndependentTag : Element
    {
    }

    public class Dimension : Element
    {
    }

    public class CurveElement : Element
    {
    }

    public class ProjectLocation : Element
    {
        public ProjectPosition Position { get; set; } = new ProjectPosition(0, 0, 0, 0);
        public ProjectPosition GetProjectPosition(XYZ point) => Position;
        public SiteLocation GetSiteLocation() => Document?.Elements.OfType<SiteLocation>().FirstOrDefault();
    }

    public class SiteLocation : Element
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double TimeZone { get; set; }
    }

    public class DirectShape : Element
    {
        public static DirectShape CreateElement(Document document, ElementId categoryId) =>
            document.AddElement(new DirectShape { Category = Category.GetCategory(document, categoryId) });
        public void SetShape(IList<GeometryObject> shape) { Geometry = new GeometryElement(shape); Document?.Modified.Add(Id); }
    }

    public class Viewport : Element
    {
    }
}
