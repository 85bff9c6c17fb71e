// Stand-in for the Revit API (Autodesk.Revit.DB ids and geometry values), the host program's own library:
// only the members the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        /// <summary>
        /// Ids outside the int range are cut to 32 bits, so Value can differ from the id given,
        /// while Revit keeps the full 64-bit value.
        /// </summary>
        public ElementId(long id) { IntegerValue = (int)id; }

        public ElementId(BuiltInCategory category) : this((int)category) { }

        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }

        public int IntegerValue { get; }

        public long Value => IntegerValue;

        public int Compare(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);

        public int CompareTo(ElementId other) => Compare(other);

        public bool Equals(ElementId other) => other is not null && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ() { }

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { var l = GetLength(); return l == 0 ? this : this / l; }
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public XYZ Add(XYZ o) => this + o;
        public XYZ Subtract(XYZ o) => this - o;
        public XYZ Multiply(double f) => this * f;
        public XYZ Negate() => this * -1;
        public bool IsAlmostEqualTo(XYZ o) => DistanceTo(o) < 1e-9;

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
        public static XYZ operator *(double f, XYZ a) => a * f;
        public static XYZ operator /(XYZ a, double f) => new XYZ(a.X / f, a.Y / f, a.Z / f);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }

        private Transform() { }

        public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public static Transform CreateTranslation(XYZ v) { var t = Identity; t.Origin = v; return t; }

        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            var a = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + a.CrossProduct(v) * Math.Sin(angle) + a * a.DotProduct(v) * (1 - Math.Cos(angle));
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);

        public Transform Multiply(Transform right) => this * right;

        public static Transform operator *(Transform l, Transform r) =>
            new Transform { Origin = l.OfPoint(r.Origin), BasisX = l.OfVector(r.BasisX), BasisY = l.OfVector(r.BasisY), BasisZ = l.OfVector(r.BasisZ) };

        public Transform Inverse
        {
            get
            {
                // Inverse of the 3x3 basis by the adjugate, then the moved origin.
                XYZ c0 = BasisY.CrossProduct(BasisZ), c1 = BasisZ.CrossProduct(BasisX), c2 = BasisX.CrossProduct(BasisY);
                double det = BasisX.DotProduct(c0);
                var t = new Transform
                {
                    BasisX = new XYZ(c0.X, c1.X, c2.X) / det,
                    BasisY = new XYZ(c0.Y, c1.Y, c2.Y) / det,
                    BasisZ = new XYZ(c0.Z, c1.Z, c2.Z) / det,
                };
                t.Origin = -t.OfVector(Origin);
                return t;
            }
        }

        public bool AlmostEqual(Transform other) =>
            Origin.IsAlmostEqualTo(other.Origin) && BasisX.IsAlmostEqualTo(other.BasisX) && BasisY.IsAlmostEqualTo(other.BasisY) && BasisZ.IsAlmostEqualTo(other.BasisZ);

        public bool IsIdentity => Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;

        internal static BoundingBoxXYZ Around(IEnumerable<XYZ> points)
        {
            var list = points.ToList();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z)),
                Max = new XYZ(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z)),
            };
        }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
        public bool Intersects(Outline o, double tolerance) =>
            MinimumPoint.X <= o.MaximumPoint.X + tolerance && o.MinimumPoint.X <= MaximumPoint.X + tolerance &&
            MinimumPoint.Y <= o.MaximumPoint.Y + tolerance && o.MinimumPoint.Y <= MaximumPoint.Y + tolerance &&
            MinimumPoint.Z <= o.MaximumPoint.Z + tolerance && o.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
        public bool Contains(XYZ p, double tolerance) =>
            p.X >= MinimumPoint.X - tolerance && p.X <= MaximumPoint.X + tolerance &&
            p.Y >= MinimumPoint.Y - tolerance && p.Y <= MaximumPoint.Y + tolerance &&
            p.Z >= MinimumPoint.Z - tolerance && p.Z <= MaximumPoint.Z + tolerance;
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        private Color() { IsValid = false; }
        /// <summary>The "no color" value, as graphic overrides carry it when they set none.</summary>
        public static Color InvalidColorValue => new Color();
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public bool IsValid { get; } = true;
    }
}
