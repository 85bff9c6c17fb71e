// Stands in for the GlmSharp NuGet package (not served here): the quaternion structs quat and dquat, written from the callers in this repo.
namespace GlmSharp
{
    [Serializable]
    public struct quat : IReadOnlyList<float>, IEquatable<quat>
    {
        public float x, y, z, w;
        public quat(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public quat(vec3 xyz, float w) : this(xyz.x, xyz.y, xyz.z, w) { }
        /// <summary>From Euler angles (pitch, yaw, roll) in radians.</summary>
        public quat(vec3 eulerAngle)
        {
            var c = new vec3((float)Math.Cos(eulerAngle.x / 2), (float)Math.Cos(eulerAngle.y / 2), (float)Math.Cos(eulerAngle.z / 2));
            var s = new vec3((float)Math.Sin(eulerAngle.x / 2), (float)Math.Sin(eulerAngle.y / 2), (float)Math.Sin(eulerAngle.z / 2));
            x = s.x * c.y * c.z - c.x * s.y * s.z;
            y = c.x * s.y * c.z + s.x * c.y * s.z;
            z = c.x * c.y * s.z - s.x * s.y * c.z;
            w = c.x * c.y * c.z + s.x * s.y * s.z;
        }
        /// <summary>From the rotation part of a matrix.</summary>
        public quat(mat3 m)
        {
            float fx = m.m00 - m.m11 - m.m22, fy = m.m11 - m.m00 - m.m22, fz = m.m22 - m.m00 - m.m11, fw = m.m00 + m.m11 + m.m22;
            int big = 0; float f = fw;
            if (fx > f) { f = fx; big = 1; }
            if (fy > f) { f = fy; big = 2; }
            if (fz > f) { f = fz; big = 3; }
            float bv = (float)Math.Sqrt(f + 1) * 0.5f, mult = 0.25f / bv;
            switch (big)
            {
                case 0: w = bv; x = (m.m12 - m.m21) * mult; y = (m.m20 - m.m02) * mult; z = (m.m01 - m.m10) * mult; break;
                case 1: w = (m.m12 - m.m21) * mult; x = bv; y = (m.m01 + m.m10) * mult; z = (m.m20 + m.m02) * mult; break;
                case 2: w = (m.m20 - m.m02) * mult; x = (m.m01 + m.m10) * mult; y = bv; z = (m.m12 + m.m21) * mult; break;
                default: w = (m.m01 - m.m10) * mult; x = (m.m20 + m.m02) * mult; y = (m.m12 + m.m21) * mult; z = bv; break;
            }
        }
        public quat(mat4 m) : this(new mat3(m)) { }
        public static quat Identity => new quat(0, 0, 0, 1);
        public static quat Zero => default;
        public static quat FromAxisAngle(float angle, vec3 v)
        {
            var s = (float)Math.Sin(angle * 0.5f);
            return new quat(v.x * s, v.y * s, v.z * s, (float)Math.Cos(angle * 0.5f));
        }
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
        public vec3 xyz => new vec3(x, y, z);
        public float LengthSqr => x * x + y * y + z * z + w * w;
        public float Length => (float)Math.Sqrt(LengthSqr);
        public quat Normalized => this / Length;
        public quat Conjugate => new quat(-x, -y, -z, w);
        public quat Inverse => Conjugate / LengthSqr;
        /// <summary>Rotation angle in radians.</summary>
        public double Angle => Math.Acos(Math.Clamp(w, -1, 1)) * 2.0;
        public vec3 Axis
        {
            get
            {
                var t = 1.0 - w * w;
                if (t <= 0) return new vec3(0, 0, 1);
                var s = 1.0 / Math.Sqrt(t);
                return new vec3((float)(x * s), (float)(y * s), (float)(z * s));
            }
        }
        public double Roll => Math.Atan2(2.0 * (x * y + w * z), w * w + x * x - y * y - z * z);
        public double Pitch => Math.Atan2(2.0 * (y * z + w * x), w * w - x * x - y * y + z * z);
        public double Yaw => Math.Asin(Math.Clamp(-2.0 * (x * z - w * y), -1.0, 1.0));
        /// <summary>(pitch, yaw, roll) in radians.</summary>
        public dvec3 EulerAngles => new dvec3(Pitch, Yaw, Roll);
        public mat3 ToMat3 => new mat3(
            1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y),
            2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x),
            2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y));
        public mat4 ToMat4 => new mat4(ToMat3);
        public quat Rotated(float angle, vec3 v) => this * FromAxisAngle(angle, v);
        public static float Dot(quat l, quat r) => l.x * r.x + l.y * r.y + l.z * r.z + l.w * r.w;
        public static quat operator *(quat p, quat q) => new quat(
            p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
            p.w * q.y + p.y * q.w + p.z * q.x - p.x * q.z,
            p.w * q.z + p.z * q.w + p.x * q.y - p.y * q.x,
            p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        public static vec3 operator *(quat q, vec3 v)
        {
            var qv = q.xyz;
            var uv = vec3.Cross(qv, v);
            var uuv = vec3.Cross(qv, uv);
            return v + (uv * q.w + uuv) * 2;
        }
        public static vec4 operator *(quat q, vec4 v) => new vec4(q * v.xyz, v.w);
        public static quat operator *(quat q, float s) => new quat(q.x * s, q.y * s, q.z * s, q.w * s);
        public static quat operator /(quat q, float s) => new quat(q.x / s, q.y / s, q.z / s, q.w / s);
        public static quat operator +(quat a, quat b) => new quat(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static quat operator -(quat a, quat b) => new quat(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static quat operator -(quat q) => new quat(-q.x, -q.y, -q.z, -q.w);
        public static bool operator ==(quat l, quat r) => l.Equals(r);
        public static bool operator !=(quat l, quat r) => !l.Equals(r);
        public bool Equals(quat o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object obj) => obj is quat o && Equals(o);
        /// <summary>
        /// HashCode.Combine is seeded per process, so these hash codes change from run to run.
        /// GlmSharp mixes the component hashes with a fixed multiplier, so its values are the same
        /// on every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Join(", ", Values);
        public static implicit operator dquat(quat q) => new dquat((double)q.x, (double)q.y, (double)q.z, (double)q.w);
    }

    [Serializable]
    public struct dquat : IReadOnlyList<double>, IEquatable<dquat>
    {
        public double x, y, z, w;
        public dquat(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public dquat(dvec3 xyz, double w) : this(xyz.x, xyz.y, xyz.z, w) { }
        /// <summary>From Euler angles (pitch, yaw, roll) in radians.</summary>
        public dquat(dvec3 eulerAngle)
        {
            var c = new dvec3((double)Math.Cos(eulerAngle.x / 2), (double)Math.Cos(eulerAngle.y / 2), (double)Math.Cos(eulerAngle.z / 2));
            var s = new dvec3((double)Math.Sin(eulerAngle.x / 2), (double)Math.Sin(eulerAngle.y / 2), (double)Math.Sin(eulerAngle.z / 2));
            x = s.x * c.y * c.z - c.x * s.y * s.z;
            y = c.x * s.y * c.z + s.x * c.y * s.z;
            z = c.x * c.y * s.z - s.x * s.y * c.z;
            w = c.x * c.y * c.z + s.x * s.y * s.z;
        }
        /// <summary>From the rotation part of a matrix.</summary>
        public dquat(dmat3 m)
        {
            double fx = m.m00 - m.m11 - m.m22, fy = m.m11 - m.m00 - m.m22, fz = m.m22 - m.m00 - m.m11, fw = m.m00 + m.m11 + m.m22;
            int big = 0; double f = fw;
            if (fx > f) { f = fx; big = 1; }
            if (fy > f) { f = fy; big = 2; }
            if (fz > f) { f = fz; big = 3; }
            double bv = (double)Math.Sqrt(f + 1) * 0.5f, mult = 0.25f / bv;
            switch (big)
            {
                case 0: w = bv; x = (m.m12 - m.m21) * mult; y = (m.m20 - m.m02) * mult; z = (m.m01 - m.m10) * mult; break;
                case 1: w = (m.m12 - m.m21) * mult; x = bv; y = (m.m01 + m.m10) * mult; z = (m.m20 + m.m02) * mult; break;
                case 2: w = (m.m20 - m.m02) * mult; x = (m.m01 + m.m10) * mult; y = bv; z = (m.m12 + m.m21) * mult; break;
                default: w = (m.m01 - m.m10) * mult; x = (m.m20 + m.m02) * mult; y = (m.m12 + m.m21) * mult; z = bv; break;
            }
        }
        public dquat(dmat4 m) : this(new dmat3(m)) { }
        public static dquat FromMat3(dmat3 m) => new dquat(m);
        public static dquat Identity => new dquat(0, 0, 0, 1);
        public static dquat Zero => default;
        public static dquat FromAxisAngle(double angle, dvec3 v)
        {
            var s = (double)Math.Sin(angle * 0.5f);
            return new dquat(v.x * s, v.y * s, v.z * s, (double)Math.Cos(angle * 0.5f));
        }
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
        public dvec3 xyz => new dvec3(x, y, z);
        public double LengthSqr => x * x + y * y + z * z + w * w;
        public double Length => (double)Math.Sqrt(LengthSqr);
        public dquat Normalized => this / Length;
        public dquat Conjugate => new dquat(-x, -y, -z, w);
        public dquat Inverse => Conjugate / LengthSqr;
        /// <summary>Rotation angle in radians.</summary>
        public double Angle => Math.Acos(Math.Clamp(w, -1, 1)) * 2.0;
        public dvec3 Axis
        {
            get
            {
                var t = 1.0 - w * w;
                if (t <= 0) return new dvec3(0, 0, 1);
                var s = 1.0 / Math.Sqrt(t);
                return new dvec3((double)(x * s), (double)(y * s), (double)(z * s));
            }
        }
        public double Roll => Math.Atan2(2.0 * (x * y + w * z), w * w + x * x - y * y - z * z);
        public double Pitch => Math.Atan2(2.0 * (y * z + w * x), w * w - x * x - y * y + z * z);
        public double Yaw => Math.Asin(Math.Clamp(-2.0 * (x * z - w * y), -1.0, 1.0));
        /// <summary>(pitch, yaw, roll) in radians.</summary>
        public dvec3 EulerAngles => new dvec3(Pitch, Yaw, Roll);
        public dmat3 ToMat3 => new dmat3(
            1 - 2 * (y * y + z * z), 2 * (x * y + w * z), 2 * (x * z - w * y),
            2 * (x * y - w * z), 1 - 2 * (x * x + z * z), 2 * (y * z + w * x),
            2 * (x * z + w * y), 2 * (y * z - w * x), 1 - 2 * (x * x + y * y));
        public dmat4 ToMat4 => new dmat4(ToMat3);
        public dquat Rotated(double angle, dvec3 v) => this * FromAxisAngle(angle, v);
        public static double Dot(dquat l, dquat r) => l.x * r.x + l.y * r.y + l.z * r.z + l.w * r.w;
        public static dquat operator *(dquat p, dquat q) => new dquat(
            p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
            p.w * q.y + p.y * q.w + p.z * q.x - p.x * q.z,
            p.w * q.z + p.z * q.w + p.x * q.y - p.y * q.x,
            p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        public static dvec3 operator *(dquat q, dvec3 v)
        {
            var qv = q.xyz;
            var uv = dvec3.Cross(qv, v);
            var uuv = dvec3.Cross(qv, uv);
            return v + (uv * q.w + uuv) * 2;
        }
        public static dvec4 operator *(dquat q, dvec4 v) => new dvec4(q * v.xyz, v.w);
        public static dquat operator *(dquat q, double s) => new dquat(q.x * s, q.y * s, q.z * s, q.w * s);
        public static dquat operator /(dquat q, double s) => new dquat(q.x / s, q.y / s, q.z / s, q.w / s);
        public static dquat operator +(dquat a, dquat b) => new dquat(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static dquat operator -(dquat a, dquat b) => new dquat(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static dquat operator -(dquat q) => new dquat(-q.x, -q.y, -q.z, -q.w);
        public static bool operator ==(dquat l, dquat r) => l.Equals(r);
        public static bool operator !=(dquat l, dquat r) => !l.Equals(r);
        public bool Equals(dquat o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
        public override bool Equals(object obj) => obj is dquat o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Join(", ", Values);
        public static explicit operator quat(dquat q) => new quat((float)q.x, (float)q.y, (float)q.z, (float)q.w);
    }
}
