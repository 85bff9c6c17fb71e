// Stand-in for the Revit API (Autodesk.Revit.DB custom export), the host program's own library: the export context
// interface, the nodes, and a CustomExporter that walks the elements a 3D view shows into the context (view, element,
// instance, link, face, material, polymesh, light, RPC), only the members the Eltador Revit plug-in calls.
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.DB
{
    public interface IExportContext
    {
        bool Start();
        void Finish();
        bool IsCanceled();
        RenderNodeAction OnViewBegin(ViewNode node);
        void OnViewEnd(ElementId elementId);
        RenderNodeAction OnElementBegin(ElementId elementId);
        void OnElementEnd(ElementId elementId);
        RenderNodeAction OnInstanceBegin(InstanceNode node);
        void OnInstanceEnd(InstanceNode node);
        RenderNodeAction OnLinkBegin(LinkNode node);
        void OnLinkEnd(LinkNode node);
        RenderNodeAction OnFaceBegin(FaceNode node);
        void OnFaceEnd(FaceNode node);
        void OnRPC(RPCNode node);
        void OnLight(LightNode node);
        void OnMaterial(MaterialNode node);
        void OnPolymesh(PolymeshTopology node);
    }

    /// <summary>
    /// Walks the elements of a view's document that the view shows (not hidden in it, not element types or views) into
    /// an export context. An exception thrown by the context ends the export as an ExternalApplicationException when
    /// ShouldStopOnError is set; otherwise the element is left and the walk goes on.
    /// </summary>
    public class CustomExporter : IDisposable
    {
        private readonly Document _document;
        private readonly IExportContext _context;

        public CustomExporter(Document document, IExportContext context) { _document = document; _context = context; }

        public bool IncludeGeometricObjects { get; set; } = true;
        public bool ShouldStopOnError { get; set; } = true;

        public void Export(View view)
        {
            if (!_context.Start()) return;
            try
            {
                if (_context.OnViewBegin(new ViewNode(view)) == RenderNodeAction.Proceed)
                    WalkDocument(_document, view);
                _context.OnViewEnd(view.Id);
            }
            finally
            {
                _context.Finish();
            }
        }

        private Document _current;

        private void WalkDocument(Document document, View view)
        {
            var outer = _current;
            _current = document;
            foreach (var element in document.Elements.Where(e => IsShown(e, view)).ToList())
            {
                if (_context.IsCanceled()) break;
                try
                {
                    if (_context.OnElementBegin(element.Id) == RenderNodeAction.Proceed)
                        WalkElement(element, view);
                    _context.OnElementEnd(element.Id);
                }
                catch (Exception e) when (e is not Exceptions.ExternalApplicationException)
                {
                    if (ShouldStopOnError) throw new Exceptions.ExternalApplicationException(e.Message);
                }
            }
            _current = outer;
        }

        private static bool IsShown(Element element, View view)
        {
            if (element is ElementType || element is View) return false;
            if (element.Geometry == null && element is not Instance) return false;
            return view == null || !element.IsHidden(view);
        }

        private void WalkElement(Element element, View view)
        {
            if (element is RevitLinkInstance link && link.LinkDocument != null)
            {
                var node = new LinkNode(link.LinkDocument, link.GetTransform());
                if (_context.OnLinkBegin(node) == RenderNodeAction.Proceed)
                    WalkDocument(link.LinkDocument, null);
                _context.OnLinkEnd(node);
                return;
            }

            if (element is FamilyInstance instance)
            {
                var node = new InstanceNode(instance.Symbol?.Id ?? ElementId.InvalidElementId, instance.GetTransform());
                if (_context.OnInstanceBegin(node) == RenderNodeAction.Proceed)
                {
                    WalkGeometry(instance.Geometry);
                    if (instance.LightAsset != null) _context.OnLight(new LightNode(instance.LightAsset, Transform.Identity));
                    if (instance.RpcAsset != null) _context.OnRPC(new RPCNode(instance.RpcAsset, Transform.Identity));
                }
                _context.OnInstanceEnd(node);
                return;
            }

            WalkGeometry(element.Geometry);
        }

        private void WalkGeometry(IEnumerable<GeometryObject> geometry)
        {
            if (geometry == null || !IncludeGeometricObjects) return;
            foreach (var item in geometry)
            {
                switch (item)
                {
                    case GeometryInstance geometryInstance:
                        var node = new InstanceNode(geometryInstance.SymbolId, geometryInstance.Transform);
                        if (_context.OnInstanceBegin(node) == RenderNodeAction.Proceed) WalkGeometry(geometryInstance.SymbolGeometry);
                        _context.OnInstanceEnd(node);
                        break;
                    case Solid solid:
                        foreach (var face in solid.FaceList) WalkFace(face);
                        break;
                    case Face face:
                        WalkFace(face);
                        break;
                    case GeometryElement nested:
                        WalkGeometry(nested);
                        break;
                }
            }
        }

        private void WalkFace(Face face)
        {
            var node = new FaceNode(face);
            if (_context.OnFaceBegin(node) == RenderNodeAction.Proceed)
            {
                var document = _current;
                var material = document.GetElement(face.MaterialElementId) as Material;
                _context.OnMaterial(new MaterialNode(material, document));
                _context.OnPolymesh(new PolymeshTopology(face));
            }
            _context.OnFaceEnd(node);
        }

        public void Dispose() { }
    }

    public enum RenderNodeAction
    {
        Proceed,
        Skip
    }

    public class RenderNode
    {
        public string NodeName { get; set; } = "";
    }

    public class ViewNode : RenderNode
    {
        private readonly View _view;
        public ViewNode(View view) { _view = view; }
        public ElementId ViewId => _view.Id;
        public CameraInfo GetCameraInfo() => (_view as View3D)?.CameraInfo ?? new CameraInfo();
    }

    public class InstanceNode : RenderNode
    {
        private readonly ElementId _symbolId;
        private readonly Transform _transform;
        public InstanceNode(ElementId symbolId, Transform transform) { _symbolId = symbolId; _transform = transform; }
        public ElementId GetSymbolId() => _symbolId;
        public Transform GetTransform() => _transform;
    }

    public class LinkNode : RenderNode
    {
        private readonly Document _document;
        private readonly Transform _transform;
        public LinkNode(Document document, Transform transform) { _document = document; _transform = transform; }
        public Document GetDocument() => _document;
        public Transform GetTransform() => _transform;
    }

    public class FaceNode : RenderNode
    {
        private readonly Face _face;
        public FaceNode(Face face) { _face = face; }
        public Face GetFace() => _face;
    }

    public class LightNode : RenderNode
    {
        private readonly Asset _asset;
        private readonly Transform _transform;
        public LightNode(Asset asset, Transform transform) { _asset = asset; _transform = transform; }
        public Asset GetAsset() => _asset;
        public Transform GetTransform() => _transform;
    }

    public class RPCNode : RenderNode
    {
        private readonly Asset _asset;
        private readonly Transform _transform;
        public RPCNode(Asset asset, Transform transform) { _asset = asset; _transform = transform; }
        public Asset GetAsset() => _asset;
        public Transform GetTransform() => _transform;
    }

    /// <summary>The material of the face being exported: the document's material element (or none), its appearance asset.</summary>
    public class MaterialNode : RenderNode
    {
        private readonly Material _material;
        private readonly Document _document;

        public MaterialNode(Material material, Document document) { _material = material; _document = document; }

        public ElementId MaterialId => _material?.Id ?? ElementId.InvalidElementId;
        public Color Color => _material?.Color ?? new Color(128, 128, 128);
        /// <summary>From 0 (opaque) to 1 (clear).</summary>
        public double Transparency => (_material?.Transparency ?? 0) / 100.0;
        /// <summary>
        /// This stub is always false and gives no override asset, unlike Revit, where an element or
        /// view can override the appearance.
        /// </summary>
        public bool HasOverriddenAppearance => false;
        public Asset GetAppearance() => _material == null ? null : (_document.GetElement(_material.AppearanceAssetId) as AppearanceAssetElement)?.RenderingAsset;
        public Asset GetAppearanceOverride() => null;
    }

    public class PolymeshFacet
    {
        public PolymeshFacet(int v1, int v2, int v3) { V1 = v1; V2 = v2; V3 = v3; }
        public int V1 { get; }
        public int V2 { get; }
        public int V3 { get; }
    }

    /// <summary>A face's triangles as a mesh: each corner its own point, one normal for the face (from its first triangle).</summary>
    public class PolymeshTopology
    {
        private readonly List<XYZ> _points;
        private readonly List<UV> _uvs;

        public PolymeshTopology(Face face)
        {
            _points = face.Triangles.ToList();
            _uvs = face.Uvs.ToList();
        }

        public int NumberOfPoints => _points.Count;
        public int NumberOfFacets => _points.Count / 3;
        public int NumberOfUVs => _uvs.Count;
        /// <summary>
        /// The distribution is fixed here, unlike Revit, which reports how the host meshed the
        /// face.
        /// </summary>
        public DistributionOfNormals DistributionOfNormals => DistributionOfNormals.OnePerFace;
        public IList<XYZ> GetPoints() => _points;
        public IList<UV> GetUVs() => _uvs;
        public IList<PolymeshFacet> GetFacets() => Enumerable.Range(0, NumberOfFacets).Select(i => new PolymeshFacet(3 * i, 3 * i + 1, 3 * i + 2)).ToList();
        /// <summary>
        /// The index is ignored here, and every index gives the first triangle's normal; in Revit,
        /// GetNormal(index) returns that index's own normal.
        /// </summary>
        public XYZ GetNormal(int index) =>
            _points.Count < 3 ? XYZ.BasisZ : (_points[1] - _points[0]).CrossProduct(_points[2] - _points[0]).Normalize();
        public IList<XYZ> GetNormals() => _points.Select(_ => GetNormal(0)).ToList();
    }

    public enum DistributionOfNormals
    {
        AtEachPoint,
        OnEachFacet,
        OnePerFace
    }
}
