// Stands in for the GlmSharp NuGet package (not served here): the vector structs vec2..dvec4, ivec2/3, uvec2, gvec4, written from the callers in this repo.
namespace GlmSharp
{
    [Serializable]
    public struct vec2 : IReadOnlyList<float>, IEquatable<vec2>
    {
        public float x, y;
        public vec2(float x, float y) { this.x = x; this.y = y; }
        public vec2(float v) { x = v; y = v; }
        public vec2(vec3 v) { x = v.x; y = v.y; }
        public vec2(vec4 v) { x = v.x; y = v.y; }
        public vec2(float[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; }
        public vec2(IEnumerable<float> v) : this(v.ToArray()) { }
        public static readonly vec2 Zero = new vec2(0);
        public static readonly vec2 Ones = new vec2(1);
        public static readonly vec2 UnitX = new vec2(1, 0);
        public static readonly vec2 UnitY = new vec2(0, 1);
        public static readonly vec2 MinValue = new vec2(float.MinValue);
        public static readonly vec2 MaxValue = new vec2(float.MaxValue);
        public static readonly vec2 PositiveInfinity = new vec2(float.PositiveInfinity);
        public static readonly vec2 NegativeInfinity = new vec2(float.NegativeInfinity);
        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 2;
        public float[] Values => new[] { x, y };
        public float[] ToArray() => Values;
        public IEnumerator<float> GetEnumerator() { yield return x; yield return y; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec2 yx { get => new vec2(y, x); set { y = value.x; x = value.y; } }
        public float r { get => x; set => x = value; }
        public float g { get => y; set => y = value; }
        public float LengthSqr => x * x + y * y;
        public float Length => (float)Math.Sqrt(LengthSqr);
        public vec2 Normalized => this / Length;
        public double Angle => Math.Atan2(y, x);
        public float Sum => x + y;
        public static float Dot(vec2 lhs, vec2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;
        public static float Distance(vec2 lhs, vec2 rhs) => (lhs - rhs).Length;
        public static bool ApproxEqual(vec2 lhs, vec2 rhs, float eps = 0.1f) => Math.Abs(lhs.x - rhs.x) <= eps && Math.Abs(lhs.y - rhs.y) <= eps;
        public static vec2 Mix(vec2 min, vec2 max, float a) => min * (1 - a) + max * a;
        public static vec2 Floor(vec2 v) => new vec2(MathF.Floor(v.x), MathF.Floor(v.y));
        public static vec2 Ceiling(vec2 v) => new vec2(MathF.Ceiling(v.x), MathF.Ceiling(v.y));
        public static vec2 Round(vec2 v) => new vec2(MathF.Round(v.x), MathF.Round(v.y));
        public static vec2 Abs(vec2 v) => new vec2(MathF.Abs(v.x), MathF.Abs(v.y));
        public static vec2 Min(vec2 a, vec2 b) => new vec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static vec2 Max(vec2 a, vec2 b) => new vec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static vec2 Clamp(vec2 v, float min, float max) => new vec2(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max));
        public static vec2 Clamp(vec2 v, vec2 min, vec2 max) => new vec2(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y));
        public static vec2 Mul(vec2 a, vec2 b) => a * b;
        public static vec2 operator +(vec2 l, vec2 r) => new vec2(l.x + r.x, l.y + r.y);
        public static vec2 operator +(vec2 l, float r) => new vec2(l.x + r, l.y + r);
        public static vec2 operator +(float l, vec2 r) => new vec2(l + r.x, l + r.y);
        public static vec2 operator -(vec2 l, vec2 r) => new vec2(l.x - r.x, l.y - r.y);
        public static vec2 operator -(vec2 l, float r) => new vec2(l.x - r, l.y - r);
        public static vec2 operator -(float l, vec2 r) => new vec2(l - r.x, l - r.y);
        public static vec2 operator *(vec2 l, vec2 r) => new vec2(l.x * r.x, l.y * r.y);
        public static vec2 operator *(vec2 l, float r) => new vec2(l.x * r, l.y * r);
        public static vec2 operator *(float l, vec2 r) => new vec2(l * r.x, l * r.y);
        public static vec2 operator /(vec2 l, vec2 r) => new vec2(l.x / r.x, l.y / r.y);
        public static vec2 operator /(vec2 l, float r) => new vec2(l.x / r, l.y / r);
        public static vec2 operator /(float l, vec2 r) => new vec2(l / r.x, l / r.y);
        public static vec2 operator -(vec2 v) => new vec2(-v.x, -v.y);
        public static bool operator ==(vec2 l, vec2 r) => l.Equals(r);
        public static bool operator !=(vec2 l, vec2 r) => !l.Equals(r);
        public bool Equals(vec2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object obj) => obj is vec2 o && Equals(o);
        /// <summary>
        /// Hash codes in this stub come from HashCode.Combine, which is seeded per process, so they
        /// change from run to run. GlmSharp mixes the component hashes with a fixed multiplier, so
        /// its values are the same on every run. This holds for every vector struct here.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Join(", ", Values);
        public static implicit operator dvec2(vec2 v) => new dvec2((double)v.x, (double)v.y);
        public static explicit operator ivec2(vec2 v) => new ivec2((int)v.x, (int)v.y);
        public static explicit operator uvec2(vec2 v) => new uvec2((uint)v.x, (uint)v.y);
    }

    [Serializable]
    public struct vec3 : IReadOnlyList<float>, IEquatable<vec3>
    {
        public float x, y, z;
        public vec3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public vec3(float v) { x = v; y = v; z = v; }
        public vec3(vec2 xy, float z) { x = xy.x; y = xy.y; this.z = z; }
        public vec3(vec2 v) { x = v.x; y = v.y; z = 0; }
        public vec3(vec4 v) { x = v.x; y = v.y; z = v.z; }
        public vec3(float[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; z = v.Length > 2 ? v[2] : 0; }
        public vec3(float[] v, int startIndex) { x = v[startIndex]; y = v[startIndex + 1]; z = v[startIndex + 2]; }
        public vec3(IEnumerable<float> v) : this(v.ToArray()) { }
        public static readonly vec3 Zero = new vec3(0);
        public static readonly vec3 Ones = new vec3(1);
        public static readonly vec3 UnitX = new vec3(1, 0, 0);
        public static readonly vec3 UnitY = new vec3(0, 1, 0);
        public static readonly vec3 UnitZ = new vec3(0, 0, 1);
        public static readonly vec3 MinValue = new vec3(float.MinValue);
        public static readonly vec3 MaxValue = new vec3(float.MaxValue);
        public static readonly vec3 PositiveInfinity = new vec3(float.PositiveInfinity);
        public static readonly vec3 NegativeInfinity = new vec3(float.NegativeInfinity);
        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 3;
        public float[] Values => new[] { x, y, z };
        public float[] ToArray() => Values;
        public IEnumerator<float> GetEnumerator() { yield return x; yield return y; yield return z; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec2 xy { get => new vec2(x, y); set { x = value.x; y = value.y; } }
        public vec2 xz { get => new vec2(x, z); set { x = value.x; z = value.y; } }
        public vec2 yz { get => new vec2(y, z); set { y = value.x; z = value.y; } }
        public float r { get => x; set => x = value; }
        public float g { get => y; set => y = value; }
        public float b { get => z; set => z = value; }
        public vec3 rgb { get => new vec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public float LengthSqr => x * x + y * y + z * z;
        public float Length => (float)Math.Sqrt(LengthSqr);
        public vec3 Normalized => this / Length;
        public float Sum => x + y + z;
        public static float Dot(vec3 lhs, vec3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        public static vec3 Cross(vec3 l, vec3 r) => new vec3(l.y * r.z - l.z * r.y, l.z * r.x - l.x * r.z, l.x * r.y - l.y * r.x);
        public static float Distance(vec3 lhs, vec3 rhs) => (lhs - rhs).Length;
        public static bool ApproxEqual(vec3 lhs, vec3 rhs, float eps = 0.1f) => Math.Abs(lhs.x - rhs.x) <= eps && Math.Abs(lhs.y - rhs.y) <= eps && Math.Abs(lhs.z - rhs.z) <= eps;
        public static vec3 Mix(vec3 min, vec3 max, float a) => min * (1 - a) + max * a;
        public static vec3 Floor(vec3 v) => new vec3(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z));
        public static vec3 Ceiling(vec3 v) => new vec3(MathF.Ceiling(v.x), MathF.Ceiling(v.y), MathF.Ceiling(v.z));
        public static vec3 Round(vec3 v) => new vec3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));
        public static vec3 Abs(vec3 v) => new vec3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        public static vec3 Min(vec3 a, vec3 b) => new vec3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static vec3 Max(vec3 a, vec3 b) => new vec3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static vec3 Clamp(vec3 v, float min, float max) => new vec3(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max), Math.Clamp(v.z, min, max));
        public static vec3 Clamp(vec3 v, vec3 min, vec3 max) => new vec3(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y), Math.Clamp(v.z, min.z, max.z));
        public static vec3 Mul(vec3 a, vec3 b) => a * b;
        public static vec3 operator +(vec3 l, vec3 r) => new vec3(l.x + r.x, l.y + r.y, l.z + r.z);
        public static vec3 operator +(vec3 l, float r) => new vec3(l.x + r, l.y + r, l.z + r);
        public static vec3 operator +(float l, vec3 r) => new vec3(l + r.x, l + r.y, l + r.z);
        public static vec3 operator -(vec3 l, vec3 r) => new vec3(l.x - r.x, l.y - r.y, l.z - r.z);
        public static vec3 operator -(vec3 l, float r) => new vec3(l.x - r, l.y - r, l.z - r);
        public static vec3 operator -(float l, vec3 r) => new vec3(l - r.x, l - r.y, l - r.z);
        public static vec3 operator *(vec3 l, vec3 r) => new vec3(l.x * r.x, l.y * r.y, l.z * r.z);
        public static vec3 operator *(vec3 l, float r) => new vec3(l.x * r, l.y * r, l.z * r);
        public static vec3 operator *(float l, vec3 r) => new vec3(l * r.x, l * r.y, l * r.z);
        public static vec3 operator /(vec3 l, vec3 r) => new vec3(l.x / r.x, l.y / r.y, l.z / r.z);
        public static vec3 operator /(vec3 l, float r) => new vec3(l.x / r, l.y / r, l.z / r);
        public static vec3 operator /(float l, vec3 r) => new vec3(l / r.x, l / r.y, l / r.z);
        public static vec3 operator -(vec3 v) => new vec3(-v.x, -v.y, -v.z);
        public static bool operator ==(vec3 l, vec3 r) => l.Equals(r);
        public static bool operator !=(vec3 l, vec3 r) => !l.Equals(r);
        public bool Equals(vec3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object obj) => obj is vec3 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Join(", ", Values);
        public static implicit operator dvec3(vec3 v) => new dvec3((double)v.x, (double)v.y, (double)v.z);
        public static explicit operator ivec3(vec3 v) => new ivec3((int)v.x, (int)v.y, (int)v.z);
    }

    [Serializable]
    public struct vec4 : IReadOnlyList<float>, IEquatable<vec4>
    {
        public float x, y, z, w;
        public vec4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public vec4(float v) { x = v; y = v; z = v; w = v; }
        public vec4(vec3 xyz, float w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public vec4(vec2 xy, float z, float w) { x = xy.x; y = xy.y; this.z = z; this.w = w; }
        public vec4(vec2 v) { x = v.x; y = v.y; z = 0; w = 0; }
        public vec4(vec3 v) { x = v.x; y = v.y; z = v.z; w = 0; }
        public vec4(float[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; z = v.Length > 2 ? v[2] : 0; w = v.Length > 3 ? v[3] : 0; }
        public vec4(IEnumerable<float> v) : this(v.ToArray()) { }
        public static readonly vec4 Zero = new vec4(0);
        public static readonly vec4 Ones = new vec4(1);
        public static readonly vec4 UnitX = new vec4(1, 0, 0, 0);
        public static readonly vec4 UnitY = new vec4(0, 1, 0, 0);
        public static readonly vec4 UnitZ = new vec4(0, 0, 1, 0);
        public static readonly vec4 UnitW = new vec4(0, 0, 0, 1);
        public static readonly vec4 MinValue = new vec4(float.MinValue);
        public static readonly vec4 MaxValue = new vec4(float.MaxValue);
        public static readonly vec4 PositiveInfinity = new vec4(float.PositiveInfinity);
        public static readonly vec4 NegativeInfinity = new vec4(float.NegativeInfinity);
        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 4;
        public float[] Values => new[] { x, y, z, w };
        public float[] ToArray() => Values;
        public IEnumerator<float> GetEnumerator() { yield return x; yield return y; yield return z; yield return w; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec2 xy { get => new vec2(x, y); set { x = value.x; y = value.y; } }
        public vec2 xz { get => new vec2(x, z); set { x = value.x; z = value.y; } }
        public vec2 yz { get => new vec2(y, z); set { y = value.x; z = value.y; } }
        public vec2 zw { get => new vec2(z, w); set { z = value.x; w = value.y; } }
        public vec3 xyz { get => new vec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public float r { get => x; set => x = value; }
        public float g { get => y; set => y = value; }
        public float b { get => z; set => z = value; }
        public float a { get => w; set => w = value; }
        public vec3 rgb { get => new vec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public float LengthSqr => x * x + y * y + z * z + w * w;
        public float Length => (float)Math.Sqrt(LengthSqr);
        public vec4 Normalized => this / Length;
        public float Sum => x + y + z + w;
        public static float Dot(vec4 lhs, vec4 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z + lhs.w * rhs.w;
        public static float Distance(vec4 lhs, vec4 rhs) => (lhs - rhs).Length;
        public static bool ApproxEqual(vec4 lhs, vec4 rhs, float eps = 0.1f) => Math.Abs(lhs.x - rhs.x) <= eps && Math.Abs(lhs.y - rhs.y) <= eps && Math.Abs(lhs.z - rhs.z) <= eps && Math.Abs(lhs.w - rhs.w) <= eps;
        public static vec4 Mix(vec4 min, vec4 max, float a) => min * (1 - a) + max * a;
        public static vec4 Floor(vec4 v) => new vec4(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z), MathF.Floor(v.w));
        public static vec4 Ceiling(vec4 v) => new vec4(MathF.Ceiling(v.x), MathF.Ceiling(v.y), MathF.Ceiling(v.z), MathF.Ceiling(v.w));
        public static vec4 Round(vec4 v) => new vec4(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z), MathF.Round(v.w));
        public static vec4 Abs(vec4 v) => new vec4(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z), MathF.Abs(v.w));
        public static vec4 Min(vec4 a, vec4 b) => new vec4(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z), Math.Min(a.w, b.w));
        public static vec4 Max(vec4 a, vec4 b) => new vec4(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z), Math.Max(a.w, b.w));
        public static vec4 Clamp(vec4 v, float min, float max) => new vec4(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max), Math.Clamp(v.z, min, max), Math.Clamp(v.w, min, max));
        public static vec4 Clamp(vec4 v, vec4 min, vec4 max) => new vec4(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y), Math.Clamp(v.z, min.z, max.z), Math.Clamp(v.w, min.w, max.w));
        public static vec4 Mul(vec4 a, vec4 b) => a * b;
        public static vec4 operator +(vec4 l, vec4 r) => new vec4(l.x + r.x, l.y + r.y, l.z + r.z, l.w + r.w);
        public static vec4 operator +(vec4 l, float r) => new vec4(l.x + r, l.y + r, l.z + r, l.w + r);
        public static vec4 operator +(float l, vec4 r) => new vec4(l + r.x, l + r.y, l + r.z, l + r.w);
        public static vec4 operator -(vec4 l, vec4 r) => new vec4(l.x - r.x, l.y - r.y, l.z - r.z, l.w - r.w);
        public static vec4 operator -(vec4 l, float r) => new vec4(l.x - r, l.y - r, l.z - r, l.w - r);
        public static vec4 operator -(float l, vec4 r) => new vec4(l - r.x, l - r.y, l - r.z, l - r.w);
        public static vec4 operator *(vec4 l, vec4 r) => new vec4(l.x * r.x, l.y * r.y, l.z * r.z, l.w * r.w);
        public static vec4 operator *(vec4 l, float r) => new vec4(l.x * r, l.y * r, l.z * r, l.w * r);
        public static vec4 operator *(float l, vec4 r) => new vec4(l * r.x, l * r.y, l * r.z, l * r.w);
        public static vec4 operator /(vec4 l, vec4 r) => new vec4(l.x / r.x, l.y / r.y, l.z / r.z, l.w / r.w);
        public static vec4 operator /(vec4 l, float r) => new vec4(l.x / r, l.y / r, l.z / r, l.w / r);
        public static vec4 operator /(float l, vec4 r) => new vec4(l / r.x, l / r.y, l / r.z, l / r.w);
        public static vec4 operator -(vec4 v) => new vec4(-v.x, -v.y, -v.z, -v.w);
        public static bool operator ==(vec4 l, vec4 r) => l.Equals(r);
        public static bool operator !=(vec4 l, vec4 r) => !l.Equals(r);
        public bool Equals(vec4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object obj) => obj is vec4 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Join(", ", Values);
        public static implicit operator dvec4(vec4 v) => new dvec4((double)v.x, (double)v.y, (double)v.z, (double)v.w);
    }

    [Serializable]
    public struct dvec2 : IReadOnlyList<double>, IEquatable<dvec2>
    {
        public double x, y;
        public dvec2(double x, double y) { this.x = x; this.y = y; }
        public dvec2(double v) { x = v; y = v; }
        public dvec2(dvec3 v) { x = v.x; y = v.y; }
        public dvec2(dvec4 v) { x = v.x; y = v.y; }
        public dvec2(double[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; }
        public dvec2(IEnumerable<double> v) : this(v.ToArray()) { }
        public static readonly dvec2 Zero = new dvec2(0);
        public static readonly dvec2 Ones = new dvec2(1);
        public static readonly dvec2 UnitX = new dvec2(1, 0);
        public static readonly dvec2 UnitY = new dvec2(0, 1);
        public static readonly dvec2 MinValue = new dvec2(double.MinValue);
        public static readonly dvec2 MaxValue = new dvec2(double.MaxValue);
        public static readonly dvec2 PositiveInfinity = new dvec2(double.PositiveInfinity);
        public static readonly dvec2 NegativeInfinity = new dvec2(double.NegativeInfinity);
        public double this[int index]
        {
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 2;
        public double[] Values => new[] { x, y };
        public double[] ToArray() => Values;
        public IEnumerator<double> GetEnumerator() { yield return x; yield return y; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public dvec2 xy { get => new dvec2(x, y); set { x = value.x; y = value.y; } }
        public dvec2 yx { get => new dvec2(y, x); set { y = value.x; x = value.y; } }
        public double r { get => x; set => x = value; }
        public double g { get => y; set => y = value; }
        public double LengthSqr => x * x + y * y;
        public double Length => (double)Math.Sqrt(LengthSqr);
        public dvec2 Normalized => this / Length;
        public double Angle => Math.Atan2(y, x);
        public double Sum => x + y;
        public static double Dot(dvec2 lhs, dvec2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;
        public static double Distance(dvec2 lhs, dvec2 rhs) => (lhs - rhs).Length;
        public static bool ApproxEqual(dvec2 lhs, dvec2 rhs, double eps = 0.1f) => Math.Abs(lhs.x - rhs.x) <= eps && Math.Abs(lhs.y - rhs.y) <= eps;
        public static dvec2 Mix(dvec2 min, dvec2 max, double a) => min * (1 - a) + max * a;
        public static dvec2 Floor(dvec2 v) => new dvec2(Math.Floor(v.x), Math.Floor(v.y));
        public static dvec2 Ceiling(dvec2 v) => new dvec2(Math.Ceiling(v.x), Math.Ceiling(v.y));
        public static dvec2 Round(dvec2 v) => new dvec2(Math.Round(v.x), Math.Round(v.y));
        public static dvec2 Abs(dvec2 v) => new dvec2(Math.Abs(v.x), Math.Abs(v.y));
        public static dvec2 Min(dvec2 a, dvec2 b) => new dvec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static dvec2 Max(dvec2 a, dvec2 b) => new dvec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static dvec2 Clamp(dvec2 v, double min, double max) => new dvec2(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max));
        public static dvec2 Clamp(dvec2 v, dvec2 min, dvec2 max) => new dvec2(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y));
        public static dvec2 Mul(dvec2 a, dvec2 b) => a * b;
        public static dvec2 operator +(dvec2 l, dvec2 r) => new dvec2(l.x + r.x, l.y + r.y);
        public static dvec2 operator +(dvec2 l, double r) => new dvec2(l.x + r, l.y + r);
        public static dvec2 operator +(double l, dvec2 r) => new dvec2(l + r.x, l + r.y);
        public static dvec2 operator -(dvec2 l, dvec2 r) => new dvec2(l.x - r.x, l.y - r.y);
        public static dvec2 operator -(dvec2 l, double r) => new dvec2(l.x - r, l.y - r);
        public static dvec2 operator -(double l, dvec2 r) => new dvec2(l - r.x, l - r.y);
        public static dvec2 operator *(dvec2 l, dvec2 r) => new dvec2(l.x * r.x, l.y * r.y);
        public static dvec2 operator *(dvec2 l, double r) => new dvec2(l.x * r, l.y * r);
        public static dvec2 operator *(double l, dvec2 r) => new dvec2(l * r.x, l * r.y);
        public static dvec2 operator /(dvec2 l, dvec2 r) => new dvec2(l.x / r.x, l.y / r.y);
        public static dvec2 operator /(dvec2 l, double r) => new dvec2(l.x / r, l.y / r);
        public static dvec2 operator /(double l, dvec2 r) => new dvec2(l / r.x, l / r.y);
        public static dvec2 operator %(dvec2 l, double r) => new dvec2(l.x % r, l.y % r);
        public static dvec2 operator -(dvec2 v) => new dvec2(-v.x, -v.y);
        public static bool operator ==(dvec2 l, dvec2 r) => l.Equals(r);
        public static bool operator !=(dvec2 l, dvec2 r) => !l.Equals(r);
        public bool Equals(dvec2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object obj) => obj is dvec2 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator vec2(dvec2 v) => new vec2((float)v.x, (float)v.y);
        public static explicit operator ivec2(dvec2 v) => new ivec2((int)v.x, (int)v.y);
        public static explicit operator uvec2(dvec2 v) => new uvec2((uint)v.x, (uint)v.y);
    }

    [Serializable]
    public struct dvec3 : IReadOnlyList<double>, IEquatable<dvec3>
    {
        public double x, y, z;
        public dvec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public static explicit operator dvec2(dvec3 v) => new dvec2(v.x, v.y);
        public dvec3(double v) { x = v; y = v; z = v; }
        public dvec3(dvec2 xy, double z) { x = xy.x; y = xy.y; this.z = z; }
        public dvec3(dvec2 v) { x = v.x; y = v.y; z = 0; }
        public dvec3(dvec4 v) { x = v.x; y = v.y; z = v.z; }
        public dvec3(double[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; z = v.Length > 2 ? v[2] : 0; }
        public dvec3(IEnumerable<double> v) : this(v.ToArray()) { }
        public static readonly dvec3 Zero = new dvec3(0);
        public static readonly dvec3 Ones = new dvec3(1);
        public static readonly dvec3 UnitX = new dvec3(1, 0, 0);
        public static readonly dvec3 UnitY = new dvec3(0, 1, 0);
        public static readonly dvec3 UnitZ = new dvec3(0, 0, 1);
        public static readonly dvec3 MinValue = new dvec3(double.MinValue);
        public static readonly dvec3 MaxValue = new dvec3(double.MaxValue);
        public static readonly dvec3 PositiveInfinity = new dvec3(double.PositiveInfinity);
        public static readonly dvec3 NegativeInfinity = new dvec3(double.NegativeInfinity);
        public double this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 3;
        public double[] Values => new[] { x, y, z };
        public double[] ToArray() => Values;
        public IEnumerator<double> GetEnumerator() { yield return x; yield return y; yield return z; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public dvec2 xy { get => new dvec2(x, y); set { x = value.x; y = value.y; } }
        public dvec2 xz { get => new dvec2(x, z); set { x = value.x; z = value.y; } }
        public dvec2 yz { get => new dvec2(y, z); set { y = value.x; z = value.y; } }
        public double r { get => x; set => x = value; }
        public double g { get => y; set => y = value; }
        public double b { get => z; set => z = value; }
        public dvec3 rgb { get => new dvec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public double LengthSqr => x * x + y * y + z * z;
        public double Length => (double)Math.Sqrt(LengthSqr);
        public dvec3 Normalized => this / Length;
        public double Sum => x + y + z;
        public static double Dot(dvec3 lhs, dvec3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        public static dvec3 Cross(dvec3 l, dvec3 r) => new dvec3(l.y * r.z - l.z * r.y, l.z * r.x - l.x * r.z, l.x * r.y - l.y * r.x);
        public static double Distance(dvec3 lhs, dvec3 rhs) => (lhs - rhs).Length;
        public static bool ApproxEqual(dvec3 lhs, dvec3 rhs, double eps = 0.1f) => Math.Abs(lhs.x - rhs.x) <= eps && Math.Abs(lhs.y - rhs.y) <= eps && Math.Abs(lhs.z - rhs.z) <= eps;
        public static dvec3 Mix(dvec3 min, dvec3 max, double a) => min * (1 - a) + max * a;
        public static dvec3 Floor(dvec3 v) => new dvec3(Math.Floor(v.x), Math.Floor(v.y), Math.Floor(v.z));
        public static dvec3 Ceiling(dvec3 v) => new dvec3(Math.Ceiling(v.x), Math.Ceiling(v.y), Math.Ceiling(v.z));
        public static dvec3 Round(dvec3 v) => new dvec3(Math.Round(v.x), Math.Round(v.y), Math.Round(v.z));
        public static dvec3 Abs(dvec3 v) => new dvec3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
        public static dvec3 Min(dvec3 a, dvec3 b) => new dvec3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static dvec3 Max(dvec3 a, dvec3 b) => new dvec3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static dvec3 Clamp(dvec3 v, double min, double max) => new dvec3(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max), Math.Clamp(v.z, min, max));
        public static dvec3 Clamp(dvec3 v, dvec3 min, dvec3 max) => new dvec3(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y), Math.Clamp(v.z, min.z, max.z));
        public static dvec3 Mul(dvec3 a, dvec3 b) => a * b;
        public static dvec3 operator +(dvec3 l, dvec3 r) => new dvec3(l.x + r.x, l.y + r.y, l.z + r.z);
        public static dvec3 operator +(dvec3 l, double r) => new dvec3(l.x + r, l.y + r, l.z + r);
        public static dvec3 operator +(double l, dvec3 r) => new dvec3(l + r.x, l + r.y, l + r.z);
        public static dvec3 operator -(dvec3 l, dvec3 r) => new dvec3(l.x - r.x, l.y - r.y, l.z - r.z);
        public static dvec3 operator -(dvec3 l, double r) => new dvec3(l.x - r, l.y - r, l.z - r);
        public static dvec3 operator -(double l, dvec3 r) => new dvec3(l - r.x, l - r.y, l - r.z);
        public static dvec3 operator *(dvec3 l, dvec3 r) => new dvec3(l.x * r.x, l.y * r.y, l.z * r.z);
        public static dvec3 operator *(dvec3 l, double r) => new dvec3(l.x * r, l.y * r, l.z * r);
        public static dvec3 operator *(double l, dvec3 r) => new dvec3(l * r.x, l * r.y, l * r.z);
        public static dvec3 operator /(dvec3 l, dvec3 r) => new dvec3(l.x / r.x, l.y / r.y, l.z / r.z);
        public static dvec3 operator /(dvec3 l, double r) => new dvec3(l.x / r, l.y / r, l.z / r);
        public static dvec3 operator /(double l, dvec3 r) => new dvec3(l / r.x, l / r.y, l / r.z);
        public static dvec3 operator -(dvec3 v) => new dvec3(-v.x, -v.y, -v.z);
        public static bool operator ==(dvec3 l, dvec3 r) => l.Equals(r);
        public static bool operator !=(dvec3 l, dvec3 r) => !l.Equals(r);
        public bool Equals(dvec3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object obj) => obj is dvec3 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator vec3(dvec3 v) => new vec3((float)v.x, (float)v.y, (float)v.z);
        public static explicit operator ivec3(dvec3 v) => new ivec3((int)v.x, (int)v.y, (int)v.z);
    }

    [Serializable]
    public struct dvec4 : IReadOnlyList<double>, IEquatable<dvec4>
    {
        public double x, y, z, w;
        public dvec4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public dvec4(double v) { x = v; y = v; z = v; w = v; }
        public dvec4(dvec3 xyz, double w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public dvec4(dvec2 xy, double z, double w) { x = xy.x; y = xy.y; this.z = z; this.w = w; }
        public dvec4(dvec2 v) { x = v.x; y = v.y; z = 0; w = 0; }
        public dvec4(dvec3 v) { x = v.x; y = v.y; z = v.z; w = 0; }
        public dvec4(double[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; z = v.Length > 2 ? v[2] : 0; w = v.Length > 3 ? v[3] : 0; }
        public dvec4(IEnumerable<double> v) : this(v.ToArray()) { }
        public static readonly dvec4 Zero = new dvec4(0);
        public static readonly dvec4 Ones = new dvec4(1);
        public static readonly dvec4 UnitX = new dvec4(1, 0, 0, 0);
        public static readonly dvec4 UnitY = new dvec4(0, 1, 0, 0);
        public static readonly dvec4 UnitZ = new dvec4(0, 0, 1, 0);
        public static readonly dvec4 UnitW = new dvec4(0, 0, 0, 1);
        public static readonly dvec4 MinValue = new dvec4(double.MinValue);
        public static readonly dvec4 MaxValue = new dvec4(double.MaxValue);
        public static readonly dvec4 PositiveInfinity = new dvec4(double.PositiveInfinity);
        public static readonly dvec4 NegativeInfinity = new dvec4(double.NegativeInfinity);
        public double this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, 3 => w, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 4;
        public double[] Values => new[] { x, y, z, w };
        public double[] ToArray() => Values;
        public IEnumerator<double> GetEnumerator() { yield return x; yield return y; yield return z; yield return w; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public dvec2 xy { get => new dvec2(x, y); set { x = value.x; y = value.y; } }
        public dvec2 xz { get => new dvec2(x, z); set { x = value.x; z = value.y; } }
        public dvec2 yz { get => new dvec2(y, z); set { y = value.x; z = value.y; } }
        public dvec2 zw { get => new dvec2(z, w); set { z = value.x; w = value.y; } }
        public dvec3 xyz { get => new dvec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public double r { get => x; set => x = value; }
        public double g { get => y; set => y = value; }
        public double b { get => z; set => z = value; }
        public double a { get => w; set => w = value; }
        public dvec3 rgb { get => new dvec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public double LengthSqr => x * x + y * y + z * z + w * w;
        public double Length => (double)Math.Sqrt(LengthSqr);
        public dvec4 Normalized => this / Length;
        public double Sum => x + y + z + w;
        public static double Dot(dvec4 lhs, dvec4 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z + lhs.w * rhs.w;
        public static double Distance(dvec4 lhs, dvec4 rhs) => (lhs - rhs).Length;
        public static bool ApproxEqual(dvec4 lhs, dvec4 rhs, double eps = 0.1f) => Math.Abs(lhs.x - rhs.x) <= eps && Math.Abs(lhs.y - rhs.y) <= eps && Math.Abs(lhs.z - rhs.z) <= eps && Math.Abs(lhs.w - rhs.w) <= eps;
        public static dvec4 Mix(dvec4 min, dvec4 max, double a) => min * (1 - a) + max * a;
        public static dvec4 Floor(dvec4 v) => new dvec4(Math.Floor(v.x), Math.Floor(v.y), Math.Floor(v.z), Math.Floor(v.w));
        public static dvec4 Ceiling(dvec4 v) => new dvec4(Math.Ceiling(v.x), Math.Ceiling(v.y), Math.Ceiling(v.z), Math.Ceiling(v.w));
        public static dvec4 Round(dvec4 v) => new dvec4(Math.Round(v.x), Math.Round(v.y), Math.Round(v.z), Math.Round(v.w));
        public static dvec4 Abs(dvec4 v) => new dvec4(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z), Math.Abs(v.w));
        public static dvec4 Min(dvec4 a, dvec4 b) => new dvec4(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z), Math.Min(a.w, b.w));
        public static dvec4 Max(dvec4 a, dvec4 b) => new dvec4(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z), Math.Max(a.w, b.w));
        public static dvec4 Clamp(dvec4 v, double min, double max) => new dvec4(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max), Math.Clamp(v.z, min, max), Math.Clamp(v.w, min, max));
        public static dvec4 Clamp(dvec4 v, dvec4 min, dvec4 max) => new dvec4(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y), Math.Clamp(v.z, min.z, max.z), Math.Clamp(v.w, min.w, max.w));
        public static dvec4 Mul(dvec4 a, dvec4 b) => a * b;
        public static dvec4 operator +(dvec4 l, dvec4 r) => new dvec4(l.x + r.x, l.y + r.y, l.z + r.z, l.w + r.w);
        public static dvec4 operator +(dvec4 l, double r) => new dvec4(l.x + r, l.y + r, l.z + r, l.w + r);
        public static dvec4 operator +(double l, dvec4 r) => new dvec4(l + r.x, l + r.y, l + r.z, l + r.w);
        public static dvec4 operator -(dvec4 l, dvec4 r) => new dvec4(l.x - r.x, l.y - r.y, l.z - r.z, l.w - r.w);
        public static dvec4 operator -(dvec4 l, double r) => new dvec4(l.x - r, l.y - r, l.z - r, l.w - r);
        public static dvec4 operator -(double l, dvec4 r) => new dvec4(l - r.x, l - r.y, l - r.z, l - r.w);
        public static dvec4 operator *(dvec4 l, dvec4 r) => new dvec4(l.x * r.x, l.y * r.y, l.z * r.z, l.w * r.w);
        public static dvec4 operator *(dvec4 l, double r) => new dvec4(l.x * r, l.y * r, l.z * r, l.w * r);
        public static dvec4 operator *(double l, dvec4 r) => new dvec4(l * r.x, l * r.y, l * r.z, l * r.w);
        public static dvec4 operator /(dvec4 l, dvec4 r) => new dvec4(l.x / r.x, l.y / r.y, l.z / r.z, l.w / r.w);
        public static dvec4 operator /(dvec4 l, double r) => new dvec4(l.x / r, l.y / r, l.z / r, l.w / r);
        public static dvec4 operator /(double l, dvec4 r) => new dvec4(l / r.x, l / r.y, l / r.z, l / r.w);
        public static dvec4 operator -(dvec4 v) => new dvec4(-v.x, -v.y, -v.z, -v.w);
        public static bool operator ==(dvec4 l, dvec4 r) => l.Equals(r);
        public static bool operator !=(dvec4 l, dvec4 r) => !l.Equals(r);
        public bool Equals(dvec4 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object obj) => obj is dvec4 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator vec4(dvec4 v) => new vec4((float)v.x, (float)v.y, (float)v.z, (float)v.w);
    }

    [Serializable]
    public struct ivec2 : IReadOnlyList<int>, IEquatable<ivec2>
    {
        public int x, y;
        public ivec2(int x, int y) { this.x = x; this.y = y; }
        public ivec2(int v) { x = v; y = v; }
        public ivec2(ivec3 v) { x = v.x; y = v.y; }
        public ivec2(int[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; }
        public ivec2(IEnumerable<int> v) : this(v.ToArray()) { }
        public static readonly ivec2 Zero = new ivec2(0);
        public static readonly ivec2 Ones = new ivec2(1);
        public static readonly ivec2 UnitX = new ivec2(1, 0);
        public static readonly ivec2 UnitY = new ivec2(0, 1);
        public static readonly ivec2 MinValue = new ivec2(int.MinValue);
        public static readonly ivec2 MaxValue = new ivec2(int.MaxValue);
        public int this[int index]
        {
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 2;
        public int[] Values => new[] { x, y };
        public int[] ToArray() => Values;
        public IEnumerator<int> GetEnumerator() { yield return x; yield return y; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public ivec2 yx { get => new ivec2(y, x); set { y = value.x; x = value.y; } }
        public int r { get => x; set => x = value; }
        public int g { get => y; set => y = value; }
        public int Sum => x + y;
        public static int Dot(ivec2 lhs, ivec2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;
        public static ivec2 Min(ivec2 a, ivec2 b) => new ivec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static ivec2 Max(ivec2 a, ivec2 b) => new ivec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static ivec2 Clamp(ivec2 v, int min, int max) => new ivec2(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max));
        public static ivec2 Clamp(ivec2 v, ivec2 min, ivec2 max) => new ivec2(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y));
        public static ivec2 Mul(ivec2 a, ivec2 b) => a * b;
        public static ivec2 operator +(ivec2 l, ivec2 r) => new ivec2(l.x + r.x, l.y + r.y);
        public static ivec2 operator +(ivec2 l, int r) => new ivec2(l.x + r, l.y + r);
        public static ivec2 operator +(int l, ivec2 r) => new ivec2(l + r.x, l + r.y);
        public static ivec2 operator -(ivec2 l, ivec2 r) => new ivec2(l.x - r.x, l.y - r.y);
        public static ivec2 operator -(ivec2 l, int r) => new ivec2(l.x - r, l.y - r);
        public static ivec2 operator -(int l, ivec2 r) => new ivec2(l - r.x, l - r.y);
        public static ivec2 operator *(ivec2 l, ivec2 r) => new ivec2(l.x * r.x, l.y * r.y);
        public static ivec2 operator *(ivec2 l, int r) => new ivec2(l.x * r, l.y * r);
        public static ivec2 operator *(int l, ivec2 r) => new ivec2(l * r.x, l * r.y);
        public static ivec2 operator /(ivec2 l, ivec2 r) => new ivec2(l.x / r.x, l.y / r.y);
        public static ivec2 operator /(ivec2 l, int r) => new ivec2(l.x / r, l.y / r);
        public static ivec2 operator /(int l, ivec2 r) => new ivec2(l / r.x, l / r.y);
        public static ivec2 operator -(ivec2 v) => new ivec2(-v.x, -v.y);
        public static bool operator ==(ivec2 l, ivec2 r) => l.Equals(r);
        public static bool operator !=(ivec2 l, ivec2 r) => !l.Equals(r);
        public bool Equals(ivec2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object obj) => obj is ivec2 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator vec2(ivec2 v) => new vec2((float)v.x, (float)v.y);
        public static explicit operator dvec2(ivec2 v) => new dvec2((double)v.x, (double)v.y);
        public static explicit operator uvec2(ivec2 v) => new uvec2((uint)v.x, (uint)v.y);
    }

    [Serializable]
    public struct ivec3 : IReadOnlyList<int>, IEquatable<ivec3>
    {
        public int x, y, z;
        public ivec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public ivec3(int v) { x = v; y = v; z = v; }
        public ivec3(ivec2 xy, int z) { x = xy.x; y = xy.y; this.z = z; }
        public ivec3(ivec2 v) { x = v.x; y = v.y; z = 0; }
        public ivec3(int[] v) { x = v.Length > 0 ? v[0] : 0; y = v.Length > 1 ? v[1] : 0; z = v.Length > 2 ? v[2] : 0; }
        public ivec3(IEnumerable<int> v) : this(v.ToArray()) { }
        public static readonly ivec3 Zero = new ivec3(0);
        public static readonly ivec3 Ones = new ivec3(1);
        public static readonly ivec3 UnitX = new ivec3(1, 0, 0);
        public static readonly ivec3 UnitY = new ivec3(0, 1, 0);
        public static readonly ivec3 UnitZ = new ivec3(0, 0, 1);
        public static readonly ivec3 MinValue = new ivec3(int.MinValue);
        public static readonly ivec3 MaxValue = new ivec3(int.MaxValue);
        public int this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 3;
        public int[] Values => new[] { x, y, z };
        public int[] ToArray() => Values;
        public IEnumerator<int> GetEnumerator() { yield return x; yield return y; yield return z; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public ivec2 xy { get => new ivec2(x, y); set { x = value.x; y = value.y; } }
        public ivec2 xz { get => new ivec2(x, z); set { x = value.x; z = value.y; } }
        public ivec2 yz { get => new ivec2(y, z); set { y = value.x; z = value.y; } }
        public int r { get => x; set => x = value; }
        public int g { get => y; set => y = value; }
        public int b { get => z; set => z = value; }
        public ivec3 rgb { get => new ivec3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public int Sum => x + y + z;
        public static int Dot(ivec3 lhs, ivec3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        public static ivec3 Cross(ivec3 l, ivec3 r) => new ivec3(l.y * r.z - l.z * r.y, l.z * r.x - l.x * r.z, l.x * r.y - l.y * r.x);
        public static ivec3 Min(ivec3 a, ivec3 b) => new ivec3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static ivec3 Max(ivec3 a, ivec3 b) => new ivec3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static ivec3 Clamp(ivec3 v, int min, int max) => new ivec3(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max), Math.Clamp(v.z, min, max));
        public static ivec3 Clamp(ivec3 v, ivec3 min, ivec3 max) => new ivec3(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y), Math.Clamp(v.z, min.z, max.z));
        public static ivec3 Mul(ivec3 a, ivec3 b) => a * b;
        public static ivec3 operator +(ivec3 l, ivec3 r) => new ivec3(l.x + r.x, l.y + r.y, l.z + r.z);
        public static ivec3 operator +(ivec3 l, int r) => new ivec3(l.x + r, l.y + r, l.z + r);
        public static ivec3 operator +(int l, ivec3 r) => new ivec3(l + r.x, l + r.y, l + r.z);
        public static ivec3 operator -(ivec3 l, ivec3 r) => new ivec3(l.x - r.x, l.y - r.y, l.z - r.z);
        public static ivec3 operator -(ivec3 l, int r) => new ivec3(l.x - r, l.y - r, l.z - r);
        public static ivec3 operator -(int l, ivec3 r) => new ivec3(l - r.x, l - r.y, l - r.z);
        public static ivec3 operator *(ivec3 l, ivec3 r) => new ivec3(l.x * r.x, l.y * r.y, l.z * r.z);
        public static ivec3 operator *(ivec3 l, int r) => new ivec3(l.x * r, l.y * r, l.z * r);
        public static ivec3 operator *(int l, ivec3 r) => new ivec3(l * r.x, l * r.y, l * r.z);
        public static ivec3 operator /(ivec3 l, ivec3 r) => new ivec3(l.x / r.x, l.y / r.y, l.z / r.z);
        public static ivec3 operator /(ivec3 l, int r) => new ivec3(l.x / r, l.y / r, l.z / r);
        public static ivec3 operator /(int l, ivec3 r) => new ivec3(l / r.x, l / r.y, l / r.z);
        public static ivec3 operator -(ivec3 v) => new ivec3(-v.x, -v.y, -v.z);
        public static bool operator ==(ivec3 l, ivec3 r) => l.Equals(r);
        public static bool operator !=(ivec3 l, ivec3 r) => !l.Equals(r);
        public bool Equals(ivec3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
        public override bool Equals(object obj) => obj is ivec3 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator vec3(ivec3 v) => new vec3((float)v.x, (float)v.y, (float)v.z);
        public static explicit operator dvec3(ivec3 v) => new dvec3((double)v.x, (double)v.y, (double)v.z);
    }

    [Serializable]
    public struct uvec2 : IReadOnlyList<uint>, IEquatable<uvec2>
    {
        public uint x, y;
        public uvec2(uint x, uint y) { this.x = x; this.y = y; }
        public uvec2(uint v) { x = v; y = v; }
        public uvec2(uint[] v) { x = v.Length > 0 ? v[0] : 0u; y = v.Length > 1 ? v[1] : 0u; }
        public uvec2(IEnumerable<uint> v) : this(v.ToArray()) { }
        public static readonly uvec2 Zero = new uvec2(0u);
        public static readonly uvec2 Ones = new uvec2(1u);
        public static readonly uvec2 UnitX = new uvec2(1u, 0u);
        public static readonly uvec2 UnitY = new uvec2(0u, 1u);
        public static readonly uvec2 MinValue = new uvec2(uint.MinValue);
        public static readonly uvec2 MaxValue = new uvec2(uint.MaxValue);
        public uint this[int index]
        {
            get => index switch { 0 => x, 1 => y, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 2;
        public uint[] Values => new[] { x, y };
        public uint[] ToArray() => Values;
        public IEnumerator<uint> GetEnumerator() { yield return x; yield return y; }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public uvec2 yx { get => new uvec2(y, x); set { y = value.x; x = value.y; } }
        public uint r { get => x; set => x = value; }
        public uint g { get => y; set => y = value; }
        public uint Sum => x + y;
        public static uint Dot(uvec2 lhs, uvec2 rhs) => lhs.x * rhs.x + lhs.y * rhs.y;
        public static uvec2 Min(uvec2 a, uvec2 b) => new uvec2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static uvec2 Max(uvec2 a, uvec2 b) => new uvec2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static uvec2 Clamp(uvec2 v, uint min, uint max) => new uvec2(Math.Clamp(v.x, min, max), Math.Clamp(v.y, min, max));
        public static uvec2 Clamp(uvec2 v, uvec2 min, uvec2 max) => new uvec2(Math.Clamp(v.x, min.x, max.x), Math.Clamp(v.y, min.y, max.y));
        public static uvec2 Mul(uvec2 a, uvec2 b) => a * b;
        public static uvec2 operator +(uvec2 l, uvec2 r) => new uvec2(l.x + r.x, l.y + r.y);
        public static uvec2 operator +(uvec2 l, uint r) => new uvec2(l.x + r, l.y + r);
        public static uvec2 operator +(uint l, uvec2 r) => new uvec2(l + r.x, l + r.y);
        public static uvec2 operator -(uvec2 l, uvec2 r) => new uvec2(l.x - r.x, l.y - r.y);
        public static uvec2 operator -(uvec2 l, uint r) => new uvec2(l.x - r, l.y - r);
        public static uvec2 operator -(uint l, uvec2 r) => new uvec2(l - r.x, l - r.y);
        public static uvec2 operator *(uvec2 l, uvec2 r) => new uvec2(l.x * r.x, l.y * r.y);
        public static uvec2 operator *(uvec2 l, uint r) => new uvec2(l.x * r, l.y * r);
        public static uvec2 operator *(uint l, uvec2 r) => new uvec2(l * r.x, l * r.y);
        public static uvec2 operator /(uvec2 l, uvec2 r) => new uvec2(l.x / r.x, l.y / r.y);
        public static uvec2 operator /(uvec2 l, uint r) => new uvec2(l.x / r, l.y / r);
        public static uvec2 operator /(uint l, uvec2 r) => new uvec2(l / r.x, l / r.y);
        public static bool operator ==(uvec2 l, uvec2 r) => l.Equals(r);
        public static bool operator !=(uvec2 l, uvec2 r) => !l.Equals(r);
        public bool Equals(uvec2 o) => x.Equals(o.x) && y.Equals(o.y);
        public override bool Equals(object obj) => obj is uvec2 o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator vec2(uvec2 v) => new vec2((float)v.x, (float)v.y);
        public static explicit operator dvec2(uvec2 v) => new dvec2((double)v.x, (double)v.y);
        public static explicit operator ivec2(uvec2 v) => new ivec2((int)v.x, (int)v.y);
    }

    /// <summary>
    /// In this stub gvec4 is only IEquatable and has no indexer, Count or enumerator. GlmSharp's
    /// gvec4 is also an IReadOnlyList&lt;T&gt;.
    /// </summary>
    [Serializable]
    public struct gvec4<T> : IEquatable<gvec4<T>>
    {
        public T x, y, z, w;
        public gvec4(T x, T y, T z, T w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public T r { get => x; set => x = value; }
        public T g { get => y; set => y = value; }
        public T b { get => z; set => z = value; }
        public T a { get => w; set => w = value; }
        public T[] Values => new[] { x, y, z, w };
        public static bool operator ==(gvec4<T> l, gvec4<T> r) => l.Equals(r);
        public static bool operator !=(gvec4<T> l, gvec4<T> r) => !l.Equals(r);
        public bool Equals(gvec4<T> o) => EqualityComparer<T>.Default.Equals(x, o.x) && EqualityComparer<T>.Default.Equals(y, o.y) && EqualityComparer<T>.Default.Equals(z, o.z) && EqualityComparer<T>.Default.Equals(w, o.w);
        public override bool Equals(object obj) => obj is gvec4<T> o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Join(", ", Values);
    }
}
