// Stand-in for RhinoCommon's Rhino.Geometry geometry classes (GeometryBase, Mesh and its lists, Brep, Light,
// Surface, ClippingPlaneSurface, InstanceReferenceGeometry): plain state; Brep holds a box and
// Mesh.CreateFromBrep builds that box's real mesh.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    public enum MeshType { Default = 0, Render = 1, Analysis = 2, Preview = 3, Any = 4 }

    public abstract class GeometryBase
    {
        private readonly Dictionary<string, string> _userStrings = new();

        public string GetUserString(string key) => _userStrings.TryGetValue(key, out var value) ? value : null;

        public bool SetUserString(string key, string value)
        {
            _userStrings[key] = value;
            return true;
        }

        public virtual GeometryBase Duplicate()
        {
            var copy = (GeometryBase)MemberwiseClone();
            foreach (var pair in _userStrings) copy._userStrings[pair.Key] = pair.Value;
            return copy;
        }

        public abstract void Transform(Transform xform);
    }

    public struct MeshFace
    {
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public bool IsQuad => C != D;
        public bool IsTriangle => C == D;
    }

    public class MeshVertexList : IEnumerable<Point3f>
    {
        internal readonly List<Point3f> Items = new();
        public int Count => Items.Count;
        public Point3f this[int index] { get => Items[index]; set => Items[index] = value; }
        public int Add(double x, double y, double z) { Items.Add(new Point3f((float)x, (float)y, (float)z)); return Items.Count - 1; }
        public void AddVertices(IEnumerable<Point3d> vertices) { foreach (var p in vertices) Add(p.X, p.Y, p.Z); }
        public IEnumerator<Point3f> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexNormalList : IEnumerable<Vector3f>
    {
        internal readonly List<Vector3f> Items = new();
        public int Count => Items.Count;
        public int Add(double x, double y, double z) { Items.Add(new Vector3f((float)x, (float)y, (float)z)); return Items.Count - 1; }
        public IEnumerator<Vector3f> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshTextureCoordinateList : IEnumerable<Point2f>
    {
        internal readonly List<Point2f> Items = new();
        public int Count => Items.Count;
        public int Add(double u, double v) { Items.Add(new Point2f((float)u, (float)v)); return Items.Count - 1; }
        public IEnumerator<Point2f> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        internal readonly List<MeshFace> Items = new();
        public int Count => Items.Count;
        public MeshFace this[int index] => Items[index];
        public int AddFace(int a, int b, int c) { Items.Add(new MeshFace(a, b, c)); return Items.Count - 1; }
        public int AddFace(int a, int b, int c, int d) { Items.Add(new MeshFace(a, b, c, d)); return Items.Count - 1; }
        public IEnumerator<MeshFace> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshingParameters
    {
        public static MeshingParameters Default => new();
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; private set; } = new();
        public MeshVertexNormalList Normals { get; private set; } = new();
        public MeshTextureCoordinateList TextureCoordinates { get; private set; } = new();
        public MeshFaceList Faces { get; private set; } = new();

        public override GeometryBase Duplicate()
        {
            var copy = (Mesh)base.Duplicate();
            copy.Vertices = new MeshVertexList(); copy.Vertices.Items.AddRange(Vertices.Items);
            copy.Normals = new MeshVertexNormalList(); copy.Normals.Items.AddRange(Normals.Items);
            copy.TextureCoordinates = new MeshTextureCoordinateList(); copy.TextureCoordinates.Items.AddRange(TextureCoordinates.Items);
            copy.Faces = new MeshFaceList(); copy.Faces.Items.AddRange(Faces.Items);
            return copy;
        }

        /// <summary>
        /// Only vertices move in this stub, so normals keep their old direction after a rotation,
        /// while RhinoCommon transforms them too.
        /// </summary>
        public override void Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++)
            {
                var v = Vertices[i];
                var p = new Point3d(v.X, v.Y, v.Z);
                p.Transform(xform);
                Vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
            }
        }

        /// <summary>Meshes a brep: one quad per box side, four own vertices each, with outward normals and 0-1 texture coordinates.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            var box = brep.Box;
            double[] xs = { box.Min.X, box.Max.X }, ys = { box.Min.Y, box.Max.Y }, zs = { box.Min.Z, box.Max.Z };
            var mesh = new Mesh();
            // Each side: fixed axis, side (0 = min, 1 = max), and its corners in counter-clockwise order seen from outside.
            void Side(Func<int, int, Point3d> corner, Vector3d normal)
            {
                int start = mesh.Vertices.Count;
                int[][] uv = { new[] { 0, 0 }, new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 1 } };
                foreach (var c in uv)
                {
                    var p = corner(c[0], c[1]);
                    mesh.Vertices.Add(p.X, p.Y, p.Z);
                    mesh.Normals.Add(normal.X, normal.Y, normal.Z);
                    mesh.TextureCoordinates.Add(c[0], c[1]);
                }
                mesh.Faces.AddFace(start, start + 1, start + 2, start + 3);
            }
            Side((u, v) => new Point3d(xs[1 - u], ys[v], zs[0]), new Vector3d(0, 0, -1)); // bottom
            Side((u, v) => new Point3d(xs[u], ys[v], zs[1]), new Vector3d(0, 0, 1));     // top
            Side((u, v) => new Point3d(xs[u], ys[0], zs[v]), new Vector3d(0, -1, 0));    // front
            Side((u, v) => new Point3d(xs[1 - u], ys[1], zs[v]), new Vector3d(0, 1, 0)); // back
            Side((u, v) => new Point3d(xs[0], ys[1 - u], zs[v]), new Vector3d(-1, 0, 0)); // left
            Side((u, v) => new Point3d(xs[1], ys[u], zs[v]), new Vector3d(1, 0, 0));     // right
            return new[] { mesh };
        }
    }

    /// <summary>Holds only what Brep.CreateFromBox is given: an axis-aligned box.</summary>
    public class Brep : GeometryBase
    {
        internal BoundingBox Box { get; private set; }

        public static Brep CreateFromBox(BoundingBox box) => box.IsValid ? new Brep { Box = box } : null;

        /// <summary>
        /// Only the two box corners are transformed and re-sorted, so a rotated brep stays an
        /// axis-aligned box here, while RhinoCommon transforms the brep's real geometry.
        /// </summary>
        public override void Transform(Transform xform)
        {
            var min = Box.Min; min.Transform(xform);
            var max = Box.Max; max.Transform(xform);
            Box = new BoundingBox(
                new Point3d(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z)),
                new Point3d(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z)));
        }
    }

    public abstract class Surface : GeometryBase
    {
    }

    public class PlaneSurface : Surface
    {
        public Point3d Origin { get; set; }
        public Vector3d Normal { get; set; } = Vector3d.ZAxis;
        /// <summary>
        /// Only Origin moves in this stub, and Normal stays as it was, unlike RhinoCommon, which
        /// transforms the whole plane.
        /// </summary>
        public override void Transform(Transform xform) { var o = Origin; o.Transform(xform); Origin = o; }
    }

    public class ClippingPlaneSurface : PlaneSurface
    {
        private readonly List<Guid> _viewportIds = new();
        public Guid[] ViewportIds() => _viewportIds.ToArray();
        public bool AddClipViewport(Guid viewportId) { _viewportIds.Add(viewportId); return true; }
    }

    public class InstanceReferenceGeometry : GeometryBase
    {
        public InstanceReferenceGeometry(Guid instanceDefinitionId, Transform transform)
        {
            ParentIdefId = instanceDefinitionId;
            Xform = transform;
        }

        public Guid ParentIdefId { get; }
        public Transform Xform { get; private set; }
        public override void Transform(Transform xform) => Xform = xform * Xform;
    }

    public enum LightStyle { None = 0, WorldDirectional = 5, WorldPoint = 6, WorldSpot = 7, WorldLinear = 9, WorldRectangular = 10 }

    public class Light : GeometryBase
    {
        public LightStyle LightStyle { get; set; } = LightStyle.WorldPoint;
        public bool IsPointLight => LightStyle == LightStyle.WorldPoint;
        public bool IsSpotLight => LightStyle == LightStyle.WorldSpot;
        public bool IsLinearLight => LightStyle == LightStyle.WorldLinear;
        public bool IsRectangularLight => LightStyle == LightStyle.WorldRectangular;
        public bool IsValid => LightStyle != LightStyle.None;
        public bool IsEnabled { get; set; } = true;
        public double Intensity { get; set; } = 0.5;
        public Point3d Location { get; set; }
        public Vector3d Direction { get; set; } = new(0, 0, -1);
        public Vector3d Length { get; set; }
        public Vector3d Width { get; set; }
        public double SpotAngleRadians { get; set; } = Math.PI / 4;
        public Color Diffuse { get; set; } = Color.White;
        public string Name { get; set; }

        /// <summary>
        /// Only Location moves in this stub, while Direction, Length and Width stay as they were,
        /// unlike RhinoCommon, which transforms them as well.
        /// </summary>
        public override void Transform(Transform xform) { var p = Location; p.Transform(xform); Location = p; }
    }
}
