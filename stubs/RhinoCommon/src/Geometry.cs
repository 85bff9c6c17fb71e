// Stand-in for RhinoCommon's Rhino.Geometry value types (Point3d, Point3f, Point2f, Vector3d, Vector3f,
// Transform, BoundingBox) and Rhino.RhinoMath / Rhino.UnitSystem: plain values with real math.
using System;

namespace Rhino
{
    public enum UnitSystem { None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Inches = 8, Feet = 9 }

    public static class RhinoMath
    {
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        /// <summary>Factor that converts a length in <paramref name="from"/> units to <paramref name="to"/> units.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => MetersPerUnit(from) / MetersPerUnit(to);

        private static double MetersPerUnit(UnitSystem unit) => unit switch
        {
            UnitSystem.Microns => 1e-6,
            UnitSystem.Millimeters => 1e-3,
            UnitSystem.Centimeters => 1e-2,
            UnitSystem.Kilometers => 1e3,
            UnitSystem.Inches => 0.0254,
            UnitSystem.Feet => 0.3048,
            _ => 1.0,
        };
    }
}

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d ZAxis => new(0, 0, 1);
        public static Vector3d YAxis => new(0, 1, 0);
        public static Vector3d operator *(Vector3d v, double s) => new(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a) => new(-a.X, -a.Y, -a.Z);
    }

    public struct Vector3f
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Point3d
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
        public static Point3d Origin => new(0, 0, 0);
        public static Point3d operator +(Point3d p, Vector3d v) => new(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public void Transform(Transform xform)
        {
            double w = xform.M30 * X + xform.M31 * Y + xform.M32 * Z + xform.M33;
            double x = (xform.M00 * X + xform.M01 * Y + xform.M02 * Z + xform.M03) / w;
            double y = (xform.M10 * X + xform.M11 * Y + xform.M12 * Z + xform.M13) / w;
            double z = (xform.M20 * X + xform.M21 * Y + xform.M22 * Z + xform.M23) / w;
            X = x; Y = y; Z = z;
        }
    }

    public struct Point3f
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Point2f
    {
        public float X { get; set; }
        public float Y { get; set; }
        public Point2f(float x, float y) { X = x; Y = y; }
    }

    /// <summary>4x4 matrix, [row, column] fields as in RhinoCommon (translation in M03, M13, M23).</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

        public static Transform Identity => new() { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };

        public static Transform Translation(Vector3d v)
        {
            var t = Identity;
            t.M03 = v.X; t.M13 = v.Y; t.M23 = v.Z;
            return t;
        }

        /// <summary>
        /// Indices outside 0-3 fall through to row or column 3 in this stub, unlike RhinoCommon,
        /// which throws IndexOutOfRangeException.
        /// </summary>
        public double this[int row, int column]
        {
            get => row switch
            {
                0 => column switch { 0 => M00, 1 => M01, 2 => M02, _ => M03 },
                1 => column switch { 0 => M10, 1 => M11, 2 => M12, _ => M13 },
                2 => column switch { 0 => M20, 1 => M21, 2 => M22, _ => M23 },
                _ => column switch { 0 => M30, 1 => M31, 2 => M32, _ => M33 },
            };
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
                    r[i, j] = s;
                }
            return r;
        }
    }

    public struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public static BoundingBox Empty => new(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    }
}
