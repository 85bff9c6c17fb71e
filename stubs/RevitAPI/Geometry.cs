// Stand-in for the Revit API (Autodesk.Revit.DB geometry), the host program's own library: only the members the
// Eltador Revit plug-in calls, holding plain geometry (triangles) so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
        public bool IsElementGeometry => true;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;
        public GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// The transform is ignored and the same geometry comes back untransformed, unlike Revit,
        /// which returns a transformed copy.
        /// </summary>
        public GeometryElement GetTransformed(Transform transform) => this;

        /// <summary>The box around all points of the faces, instance geometry moved by its transform; null without points.</summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            var points = Points(this, Transform.Identity).ToList();
            return points.Count == 0 ? null : BoundingBoxXYZ.Around(points);
        }

        private static IEnumerable<XYZ> Points(IEnumerable<GeometryObject> objects, Transform transform)
        {
            foreach (var o in objects)
            {
                switch (o)
                {
                    case Solid solid: foreach (var p in solid.FaceList.SelectMany(f => f.Triangles)) yield return transform.OfPoint(p); break;
                    case Face face: foreach (var p in face.Triangles) yield return transform.OfPoint(p); break;
                    case GeometryInstance gi when gi.SymbolGeometry != null:
                        foreach (var p in Points(gi.SymbolGeometry, transform * gi.Transform)) yield return p;
                        break;
                    case GeometryElement ge: foreach (var p in Points(ge, transform)) yield return p; break;
                }
            }
        }
    }

    public class GeometryInstance : GeometryObject
    {
        public Transform Transform { get; set; } = Transform.Identity;
        public ElementId SymbolId { get; set; } = ElementId.InvalidElementId;
        public GeometryElement SymbolGeometry { get; set; }
        public GeometryElement GetSymbolGeometry() => SymbolGeometry;
        /// <summary>
        /// This gives the symbol geometry without applying Transform, unlike Revit, whose instance
        /// geometry is placed by the instance's transform.
        /// </summary>
        public GeometryElement GetInstanceGeometry() => SymbolGeometry;
    }

    public class Solid : GeometryObject
    {
        public List<Face> FaceList { get; } = new List<Face>();
        public double Volume { get; set; }
        public double SurfaceArea => FaceList.Sum(f => f.Area);
    }

    public class Face : GeometryObject
    {
        /// <summary>The face as triangles (three points each), the host's tessellation.</summary>
        public List<XYZ> Triangles { get; } = new List<XYZ>();
        /// <summary>Texture coordinates, one per point of Triangles (or none).</summary>
        public List<UV> Uvs { get; } = new List<UV>();
        public ElementId MaterialElementId { get; set; } = ElementId.InvalidElementId;
        public bool IsTwoSided { get; set; }
        public double Area { get; set; }
        public Reference Reference { get; set; }
    }

    public class PlanarFace : Face
    {
        public XYZ FaceNormal { get; set; } = XYZ.BasisZ;
        public XYZ Origin { get; set; } = XYZ.Zero;
    }

    public class Curve : GeometryObject
    {
        public XYZ GetEndPoint(int index) => index == 0 ? Start : End;
        protected XYZ Start { get; set; }
        protected XYZ End { get; set; }
    }

    public class Line : Curve
    {
        public XYZ Direction { get; private set; }
        public XYZ Origin { get; private set; }
        public static Line CreateBound(XYZ start, XYZ end) => new Line { Start = start, End = end, Origin = start, Direction = (end - start).Normalize() };
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line { Start = origin, End = origin + direction, Origin = origin, Direction = direction.Normalize() };
    }

    public class Plane
    {
        public XYZ Normal { get; private set; }
        public XYZ Origin { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane { Normal = normal, Origin = origin };
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves) { var l = new CurveLoop(); l._curves.AddRange(curves); return l; }
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        /// <summary>A reference to one geometry object of the element, such as a face picked by the user.</summary>
        public Reference(Element element, GeometryObject geometryObject) : this(element) { GeometryObject = geometryObject; }
        public ElementId ElementId { get; }
        public GeometryObject GeometryObject { get; }
        public ElementId LinkedElementId { get; set; } = ElementId.InvalidElementId;
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// The profile loops and direction are ignored and the solid has no faces, with Volume set
        /// to the distance, unlike Revit, which builds the extruded solid.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDirection, double extrusionDistance) =>
            new Solid { Volume = extrusionDistance };
    }

    public class TessellatedFace
    {
        public TessellatedFace(IList<XYZ> loopVertices, ElementId materialId) { Vertices = loopVertices; MaterialId = materialId; }
        public IList<XYZ> Vertices { get; }
        public ElementId MaterialId { get; }
    }

    public class TessellatedBuildIssue
    {
        public bool IsValidIssue() => false;
        public bool MakesDataUnusable() => false;
        public string GetIssueDescription() => "";
    }

    public class TessellatedShapeBuilder
    {
        private readonly List<List<TessellatedFace>> _faceSets = new List<List<TessellatedFace>>();
        public TessellatedShapeBuilderTarget Target { get; set; }
        public TessellatedShapeBuilderFallback Fallback { get; set; }
        private TessellatedShapeBuilderResult _result;
        public void OpenConnectedFaceSet(bool isSolid) => _faceSets.Add(new List<TessellatedFace>());
        public void AddFace(TessellatedFace face) => _faceSets.Last().Add(face);
        public void CloseConnectedFaceSet() { }
        /// <summary>
        /// Target and Fallback are ignored, and no face set is ever reported as having issues.
        /// </summary>
        public void Build() => _result = new TessellatedShapeBuilderResult(_faceSets);
        public TessellatedShapeBuilderResult GetBuildResult() => _result;
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly List<List<TessellatedFace>> _faceSets;
        internal TessellatedShapeBuilderResult(List<List<TessellatedFace>> faceSets) { _faceSets = faceSets; }
        public int GetNumberOfFaceSets() => _faceSets.Count;
        public IList<TessellatedBuildIssue> GetIssuesForFaceSet(int index) => new List<TessellatedBuildIssue>();
        public IList<GeometryObject> GetGeometricalObjects() =>
            _faceSets.Select(set => (GeometryObject)MakeSolid(set)).ToList();
        private static Solid MakeSolid(List<TessellatedFace> faces)
        {
            var solid = new Solid();
            foreach (var f in faces)
            {
                var face = new PlanarFace { MaterialElementId = f.MaterialId, Origin = f.Vertices[0],
                    FaceNormal = (f.Vertices[1] - f.Vertices[0]).CrossProduct(f.Vertices[2] - f.Vertices[0]).Normalize() };
                for (int i = 1; i + 1 < f.Vertices.Count; i++) face.Triangles.AddRange(new[] { f.Vertices[0], f.Vertices[i], f.Vertices[i + 1] });
                solid.FaceList.Add(face);
            }
            return solid;
        }
    }

    public enum TessellatedShapeBuilderTarget
    {
        AnyGeometry,
        Solid,
        Mesh
    }

    public enum TessellatedShapeBuilderFallback
    {
        Mesh,
        Abort,
        Salvage
    }
}
