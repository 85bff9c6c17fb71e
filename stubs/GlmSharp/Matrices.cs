// Stands in for the GlmSharp NuGet package (not served here): the column-major matrix structs mat2..dmat4x3, written from the callers in this repo.
namespace GlmSharp
{
    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct mat2 : IReadOnlyList<float>, IEquatable<mat2>
    {
        public float m00, m01, m10, m11;
        public mat2(float m00, float m01, float m10, float m11)
        {
            this.m00 = m00; this.m01 = m01; this.m10 = m10; this.m11 = m11;
        }
        public mat2(vec2 c0, vec2 c1)
        {
            m00 = c0.x; m01 = c0.y; m10 = c1.x; m11 = c1.y;
        }
        public mat2(mat3 m)
        {
            m00 = m.m00; m01 = m.m01; m10 = m.m10; m11 = m.m11;
        }
        public mat2(mat4 m)
        {
            m00 = m.m00; m01 = m.m01; m10 = m.m10; m11 = m.m11;
        }
        public mat2(mat4x3 m)
        {
            m00 = m.m00; m01 = m.m01; m10 = m.m10; m11 = m.m11;
        }
        public static mat2 Zero => default;
        public static mat2 Identity => new mat2(1, 0, 0, 1);
        public float this[int c, int r]
        {
            get => this[c * 2 + r];
            set => this[c * 2 + r] = value;
        }
        public float this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m10, 3 => m11, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m10 = value; break; case 3: m11 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 4;
        public float[] Values1D => new[] { m00, m01, m10, m11 };
        public float[,] Values => new float[,] { { m00, m01 }, { m10, m11 } };
        public float[] ToArray() => Values1D;
        public IEnumerator<float> GetEnumerator() => ((IEnumerable<float>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec2 Column0 { get => new vec2(m00, m01); set { m00 = value.x; m01 = value.y; } }
        public vec2 Column1 { get => new vec2(m10, m11); set { m10 = value.x; m11 = value.y; } }
        public vec2 Row0 { get => new vec2(m00, m10); set { m00 = value.x; m10 = value.y; } }
        public vec2 Row1 { get => new vec2(m01, m11); set { m01 = value.x; m11 = value.y; } }
        public mat2 Transposed => new mat2(m00, m10, m01, m11);
        public float Determinant => (float)MatrixMath.Determinant(Values1D, 2);
        public mat2 Inverse => new mat2(MatrixMath.Inverse(Values1D, 2).Select(v => (float)v).ToArray());
        private mat2(float[] v) : this() { for (int i = 0; i < 4; i++) this[i] = v[i]; }
        public static vec2 operator *(mat2 m, vec2 v) => new vec2(m.m00 * v.x + m.m10 * v.y, m.m01 * v.x + m.m11 * v.y);
        public static mat2 operator *(mat2 a, mat2 b) => new mat2(a.m00 * b.m00 + a.m10 * b.m01, a.m01 * b.m00 + a.m11 * b.m01, a.m00 * b.m10 + a.m10 * b.m11, a.m01 * b.m10 + a.m11 * b.m11);
        public static mat2 operator *(mat2 m, float s) => new mat2(m.m00 * s, m.m01 * s, m.m10 * s, m.m11 * s);
        public static mat2 operator +(mat2 a, mat2 b) => new mat2(a.m00 + b.m00, a.m01 + b.m01, a.m10 + b.m10, a.m11 + b.m11);
        public static mat2 operator -(mat2 a, mat2 b) => new mat2(a.m00 - b.m00, a.m01 - b.m01, a.m10 - b.m10, a.m11 - b.m11);
        public static bool operator ==(mat2 l, mat2 r) => l.Equals(r);
        public static bool operator !=(mat2 l, mat2 r) => !l.Equals(r);
        public bool Equals(mat2 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m10.Equals(o.m10) && m11.Equals(o.m11);
        public override bool Equals(object obj) => obj is mat2 o && Equals(o);
        /// <summary>
        /// HashCode is seeded per process, so these hashes (the same in every matrix type here)
        /// change from run to run. GlmSharp's hashes instead combine the element hashes with a
        /// fixed multiplier. Equal matrices still hash alike within one run.
        /// </summary>
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
    }

    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct mat3 : IReadOnlyList<float>, IEquatable<mat3>
    {
        public float m00, m01, m02, m10, m11, m12, m20, m21, m22;
        public mat3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m20 = m20; this.m21 = m21; this.m22 = m22;
        }
        public mat3(vec3 c0, vec3 c1, vec3 c2)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m10 = c1.x; m11 = c1.y; m12 = c1.z; m20 = c2.x; m21 = c2.y; m22 = c2.z;
        }
        public mat3(vec2 c0, vec2 c1)
        {
            m00 = c0.x; m01 = c0.y; m02 = 0; m10 = c1.x; m11 = c1.y; m12 = 0; m20 = 0; m21 = 0; m22 = 1;
        }
        public mat3(mat2 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = 0; m10 = m.m10; m11 = m.m11; m12 = 0; m20 = 0; m21 = 0; m22 = 1;
        }
        public mat3(mat4 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22;
        }
        public mat3(mat4x3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22;
        }
        public static mat3 Zero => default;
        public static mat3 Identity => new mat3(1, 0, 0, 0, 1, 0, 0, 0, 1);
        public float this[int c, int r]
        {
            get => this[c * 3 + r];
            set => this[c * 3 + r] = value;
        }
        public float this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m02, 3 => m10, 4 => m11, 5 => m12, 6 => m20, 7 => m21, 8 => m22, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m10 = value; break; case 4: m11 = value; break; case 5: m12 = value; break; case 6: m20 = value; break; case 7: m21 = value; break; case 8: m22 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 9;
        public float[] Values1D => new[] { m00, m01, m02, m10, m11, m12, m20, m21, m22 };
        public float[,] Values => new float[,] { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 } };
        public float[] ToArray() => Values1D;
        public IEnumerator<float> GetEnumerator() => ((IEnumerable<float>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec3 Column0 { get => new vec3(m00, m01, m02); set { m00 = value.x; m01 = value.y; m02 = value.z; } }
        public vec3 Column1 { get => new vec3(m10, m11, m12); set { m10 = value.x; m11 = value.y; m12 = value.z; } }
        public vec3 Column2 { get => new vec3(m20, m21, m22); set { m20 = value.x; m21 = value.y; m22 = value.z; } }
        public vec3 Row0 { get => new vec3(m00, m10, m20); set { m00 = value.x; m10 = value.y; m20 = value.z; } }
        public vec3 Row1 { get => new vec3(m01, m11, m21); set { m01 = value.x; m11 = value.y; m21 = value.z; } }
        public vec3 Row2 { get => new vec3(m02, m12, m22); set { m02 = value.x; m12 = value.y; m22 = value.z; } }
        public mat3 Transposed => new mat3(m00, m10, m20, m01, m11, m21, m02, m12, m22);
        public float Determinant => (float)MatrixMath.Determinant(Values1D, 3);
        public mat3 Inverse => new mat3(MatrixMath.Inverse(Values1D, 3).Select(v => (float)v).ToArray());
        private mat3(float[] v) : this() { for (int i = 0; i < 9; i++) this[i] = v[i]; }
        public static vec3 operator *(mat3 m, vec3 v) => new vec3(m.m00 * v.x + m.m10 * v.y + m.m20 * v.z, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z);
        public static mat3 operator *(mat3 a, mat3 b) => new mat3(a.m00 * b.m00 + a.m10 * b.m01 + a.m20 * b.m02, a.m01 * b.m00 + a.m11 * b.m01 + a.m21 * b.m02, a.m02 * b.m00 + a.m12 * b.m01 + a.m22 * b.m02, a.m00 * b.m10 + a.m10 * b.m11 + a.m20 * b.m12, a.m01 * b.m10 + a.m11 * b.m11 + a.m21 * b.m12, a.m02 * b.m10 + a.m12 * b.m11 + a.m22 * b.m12, a.m00 * b.m20 + a.m10 * b.m21 + a.m20 * b.m22, a.m01 * b.m20 + a.m11 * b.m21 + a.m21 * b.m22, a.m02 * b.m20 + a.m12 * b.m21 + a.m22 * b.m22);
        public static mat3 operator *(mat3 m, float s) => new mat3(m.m00 * s, m.m01 * s, m.m02 * s, m.m10 * s, m.m11 * s, m.m12 * s, m.m20 * s, m.m21 * s, m.m22 * s);
        public static mat3 operator *(float s, mat3 m) => m * s;
        public static mat3 operator +(mat3 a, mat3 b) => new mat3(a.m00 + b.m00, a.m01 + b.m01, a.m02 + b.m02, a.m10 + b.m10, a.m11 + b.m11, a.m12 + b.m12, a.m20 + b.m20, a.m21 + b.m21, a.m22 + b.m22);
        public static mat3 operator -(mat3 a, mat3 b) => new mat3(a.m00 - b.m00, a.m01 - b.m01, a.m02 - b.m02, a.m10 - b.m10, a.m11 - b.m11, a.m12 - b.m12, a.m20 - b.m20, a.m21 - b.m21, a.m22 - b.m22);
        public static bool operator ==(mat3 l, mat3 r) => l.Equals(r);
        public static bool operator !=(mat3 l, mat3 r) => !l.Equals(r);
        public bool Equals(mat3 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m02.Equals(o.m02) && m10.Equals(o.m10) && m11.Equals(o.m11) && m12.Equals(o.m12) && m20.Equals(o.m20) && m21.Equals(o.m21) && m22.Equals(o.m22);
        public override bool Equals(object obj) => obj is mat3 o && Equals(o);
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
        public static explicit operator dmat3(mat3 m) => new dmat3((double)m.m00, (double)m.m01, (double)m.m02, (double)m.m10, (double)m.m11, (double)m.m12, (double)m.m20, (double)m.m21, (double)m.m22);
        public static mat3 RotateX(float angle) { var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var m = Identity; m.m11 = c; m.m12 = s; m.m21 = -s; m.m22 = c; return m; }
        public static mat3 RotateY(float angle) { var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var m = Identity; m.m00 = c; m.m02 = -s; m.m20 = s; m.m22 = c; return m; }
        public static mat3 RotateZ(float angle) { var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var m = Identity; m.m00 = c; m.m01 = s; m.m10 = -s; m.m11 = c; return m; }
        public static mat3 Rotate(float angle, vec3 axis)
        {
            var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var t = 1 - c; var a = axis.Normalized; var m = Identity;
            m.m00 = c + t * a.x * a.x; m.m01 = t * a.x * a.y + s * a.z; m.m02 = t * a.x * a.z - s * a.y;
            m.m10 = t * a.x * a.y - s * a.z; m.m11 = c + t * a.y * a.y; m.m12 = t * a.y * a.z + s * a.x;
            m.m20 = t * a.x * a.z + s * a.y; m.m21 = t * a.y * a.z - s * a.x; m.m22 = c + t * a.z * a.z;
            return m;
        }
    }

    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct mat4 : IReadOnlyList<float>, IEquatable<mat4>
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public mat4(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13, float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03; this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13; this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23; this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }
        public mat4(vec4 c0, vec4 c1, vec4 c2, vec4 c3)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m03 = c0.w; m10 = c1.x; m11 = c1.y; m12 = c1.z; m13 = c1.w; m20 = c2.x; m21 = c2.y; m22 = c2.z; m23 = c2.w; m30 = c3.x; m31 = c3.y; m32 = c3.z; m33 = c3.w;
        }
        public mat4(mat2 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = 0; m03 = 0; m10 = m.m10; m11 = m.m11; m12 = 0; m13 = 0; m20 = 0; m21 = 0; m22 = 1; m23 = 0; m30 = 0; m31 = 0; m32 = 0; m33 = 1;
        }
        public mat4(mat3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m03 = 0; m10 = m.m10; m11 = m.m11; m12 = m.m12; m13 = 0; m20 = m.m20; m21 = m.m21; m22 = m.m22; m23 = 0; m30 = 0; m31 = 0; m32 = 0; m33 = 1;
        }
        public mat4(mat4x3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m03 = 0; m10 = m.m10; m11 = m.m11; m12 = m.m12; m13 = 0; m20 = m.m20; m21 = m.m21; m22 = m.m22; m23 = 0; m30 = m.m30; m31 = m.m31; m32 = m.m32; m33 = 1;
        }
        public static mat4 Zero => default;
        public static mat4 Identity => new mat4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        public float this[int c, int r]
        {
            get => this[c * 4 + r];
            set => this[c * 4 + r] = value;
        }
        public float this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m02, 3 => m03, 4 => m10, 5 => m11, 6 => m12, 7 => m13, 8 => m20, 9 => m21, 10 => m22, 11 => m23, 12 => m30, 13 => m31, 14 => m32, 15 => m33, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break; case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break; case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break; case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 16;
        public float[] Values1D => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        public float[,] Values => new float[,] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { m30, m31, m32, m33 } };
        public float[] ToArray() => Values1D;
        public IEnumerator<float> GetEnumerator() => ((IEnumerable<float>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec4 Column0 { get => new vec4(m00, m01, m02, m03); set { m00 = value.x; m01 = value.y; m02 = value.z; m03 = value.w; } }
        public vec4 Column1 { get => new vec4(m10, m11, m12, m13); set { m10 = value.x; m11 = value.y; m12 = value.z; m13 = value.w; } }
        public vec4 Column2 { get => new vec4(m20, m21, m22, m23); set { m20 = value.x; m21 = value.y; m22 = value.z; m23 = value.w; } }
        public vec4 Column3 { get => new vec4(m30, m31, m32, m33); set { m30 = value.x; m31 = value.y; m32 = value.z; m33 = value.w; } }
        public vec4 Row0 { get => new vec4(m00, m10, m20, m30); set { m00 = value.x; m10 = value.y; m20 = value.z; m30 = value.w; } }
        public vec4 Row1 { get => new vec4(m01, m11, m21, m31); set { m01 = value.x; m11 = value.y; m21 = value.z; m31 = value.w; } }
        public vec4 Row2 { get => new vec4(m02, m12, m22, m32); set { m02 = value.x; m12 = value.y; m22 = value.z; m32 = value.w; } }
        public vec4 Row3 { get => new vec4(m03, m13, m23, m33); set { m03 = value.x; m13 = value.y; m23 = value.z; m33 = value.w; } }
        public mat4 Transposed => new mat4(m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33);
        public float Determinant => (float)MatrixMath.Determinant(Values1D, 4);
        public mat4 Inverse => new mat4(MatrixMath.Inverse(Values1D, 4).Select(v => (float)v).ToArray());
        private mat4(float[] v) : this() { for (int i = 0; i < 16; i++) this[i] = v[i]; }
        public static vec4 operator *(mat4 m, vec4 v) => new vec4(m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30 * v.w, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31 * v.w, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32 * v.w, m.m03 * v.x + m.m13 * v.y + m.m23 * v.z + m.m33 * v.w);
        public static mat4 operator *(mat4 a, mat4 b) => new mat4(a.m00 * b.m00 + a.m10 * b.m01 + a.m20 * b.m02 + a.m30 * b.m03, a.m01 * b.m00 + a.m11 * b.m01 + a.m21 * b.m02 + a.m31 * b.m03, a.m02 * b.m00 + a.m12 * b.m01 + a.m22 * b.m02 + a.m32 * b.m03, a.m03 * b.m00 + a.m13 * b.m01 + a.m23 * b.m02 + a.m33 * b.m03, a.m00 * b.m10 + a.m10 * b.m11 + a.m20 * b.m12 + a.m30 * b.m13, a.m01 * b.m10 + a.m11 * b.m11 + a.m21 * b.m12 + a.m31 * b.m13, a.m02 * b.m10 + a.m12 * b.m11 + a.m22 * b.m12 + a.m32 * b.m13, a.m03 * b.m10 + a.m13 * b.m11 + a.m23 * b.m12 + a.m33 * b.m13, a.m00 * b.m20 + a.m10 * b.m21 + a.m20 * b.m22 + a.m30 * b.m23, a.m01 * b.m20 + a.m11 * b.m21 + a.m21 * b.m22 + a.m31 * b.m23, a.m02 * b.m20 + a.m12 * b.m21 + a.m22 * b.m22 + a.m32 * b.m23, a.m03 * b.m20 + a.m13 * b.m21 + a.m23 * b.m22 + a.m33 * b.m23, a.m00 * b.m30 + a.m10 * b.m31 + a.m20 * b.m32 + a.m30 * b.m33, a.m01 * b.m30 + a.m11 * b.m31 + a.m21 * b.m32 + a.m31 * b.m33, a.m02 * b.m30 + a.m12 * b.m31 + a.m22 * b.m32 + a.m32 * b.m33, a.m03 * b.m30 + a.m13 * b.m31 + a.m23 * b.m32 + a.m33 * b.m33);
        public static mat4 operator *(mat4 m, float s) => new mat4(m.m00 * s, m.m01 * s, m.m02 * s, m.m03 * s, m.m10 * s, m.m11 * s, m.m12 * s, m.m13 * s, m.m20 * s, m.m21 * s, m.m22 * s, m.m23 * s, m.m30 * s, m.m31 * s, m.m32 * s, m.m33 * s);
        public static mat4 operator +(mat4 a, mat4 b) => new mat4(a.m00 + b.m00, a.m01 + b.m01, a.m02 + b.m02, a.m03 + b.m03, a.m10 + b.m10, a.m11 + b.m11, a.m12 + b.m12, a.m13 + b.m13, a.m20 + b.m20, a.m21 + b.m21, a.m22 + b.m22, a.m23 + b.m23, a.m30 + b.m30, a.m31 + b.m31, a.m32 + b.m32, a.m33 + b.m33);
        public static mat4 operator -(mat4 a, mat4 b) => new mat4(a.m00 - b.m00, a.m01 - b.m01, a.m02 - b.m02, a.m03 - b.m03, a.m10 - b.m10, a.m11 - b.m11, a.m12 - b.m12, a.m13 - b.m13, a.m20 - b.m20, a.m21 - b.m21, a.m22 - b.m22, a.m23 - b.m23, a.m30 - b.m30, a.m31 - b.m31, a.m32 - b.m32, a.m33 - b.m33);
        public static bool operator ==(mat4 l, mat4 r) => l.Equals(r);
        public static bool operator !=(mat4 l, mat4 r) => !l.Equals(r);
        public bool Equals(mat4 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m02.Equals(o.m02) && m03.Equals(o.m03) && m10.Equals(o.m10) && m11.Equals(o.m11) && m12.Equals(o.m12) && m13.Equals(o.m13) && m20.Equals(o.m20) && m21.Equals(o.m21) && m22.Equals(o.m22) && m23.Equals(o.m23) && m30.Equals(o.m30) && m31.Equals(o.m31) && m32.Equals(o.m32) && m33.Equals(o.m33);
        public override bool Equals(object obj) => obj is mat4 o && Equals(o);
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
        public static explicit operator dmat4(mat4 m) => new dmat4((double)m.m00, (double)m.m01, (double)m.m02, (double)m.m03, (double)m.m10, (double)m.m11, (double)m.m12, (double)m.m13, (double)m.m20, (double)m.m21, (double)m.m22, (double)m.m23, (double)m.m30, (double)m.m31, (double)m.m32, (double)m.m33);
        public static mat4 Translate(float x, float y, float z) { var m = Identity; m.m30 = x; m.m31 = y; m.m32 = z; return m; }
        public static mat4 Translate(vec3 v) => Translate(v.x, v.y, v.z);
        public static mat4 Scale(float x, float y, float z) { var m = Identity; m.m00 = x; m.m11 = y; m.m22 = z; return m; }
        public static mat4 Scale(vec3 v) => Scale(v.x, v.y, v.z);
        public static mat4 Scale(float s) => Scale(s, s, s);
        public static mat4 RotateX(float angle) { var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var m = Identity; m.m11 = c; m.m12 = s; m.m21 = -s; m.m22 = c; return m; }
        public static mat4 RotateY(float angle) { var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var m = Identity; m.m00 = c; m.m02 = -s; m.m20 = s; m.m22 = c; return m; }
        public static mat4 RotateZ(float angle) { var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var m = Identity; m.m00 = c; m.m01 = s; m.m10 = -s; m.m11 = c; return m; }
        public static mat4 Rotate(float angle, vec3 axis)
        {
            var c = (float)Math.Cos(angle); var s = (float)Math.Sin(angle); var t = 1 - c; var a = axis.Normalized; var m = Identity;
            m.m00 = c + t * a.x * a.x; m.m01 = t * a.x * a.y + s * a.z; m.m02 = t * a.x * a.z - s * a.y;
            m.m10 = t * a.x * a.y - s * a.z; m.m11 = c + t * a.y * a.y; m.m12 = t * a.y * a.z + s * a.x;
            m.m20 = t * a.x * a.z + s * a.y; m.m21 = t * a.y * a.z - s * a.x; m.m22 = c + t * a.z * a.z;
            return m;
        }
    }

    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct mat4x3 : IReadOnlyList<float>, IEquatable<mat4x3>
    {
        public float m00, m01, m02, m10, m11, m12, m20, m21, m22, m30, m31, m32;
        public mat4x3(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22, float m30, float m31, float m32)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m30 = m30; this.m31 = m31; this.m32 = m32;
        }
        public mat4x3(vec3 c0, vec3 c1, vec3 c2, vec3 c3)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m10 = c1.x; m11 = c1.y; m12 = c1.z; m20 = c2.x; m21 = c2.y; m22 = c2.z; m30 = c3.x; m31 = c3.y; m32 = c3.z;
        }
        public mat4x3(mat2 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = 0; m10 = m.m10; m11 = m.m11; m12 = 0; m20 = 0; m21 = 0; m22 = 1; m30 = 0; m31 = 0; m32 = 0;
        }
        public mat4x3(mat3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22; m30 = 0; m31 = 0; m32 = 0;
        }
        public mat4x3(mat4 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22; m30 = m.m30; m31 = m.m31; m32 = m.m32;
        }
        public static mat4x3 Zero => default;
        public float this[int c, int r]
        {
            get => this[c * 3 + r];
            set => this[c * 3 + r] = value;
        }
        public float this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m02, 3 => m10, 4 => m11, 5 => m12, 6 => m20, 7 => m21, 8 => m22, 9 => m30, 10 => m31, 11 => m32, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m10 = value; break; case 4: m11 = value; break; case 5: m12 = value; break; case 6: m20 = value; break; case 7: m21 = value; break; case 8: m22 = value; break; case 9: m30 = value; break; case 10: m31 = value; break; case 11: m32 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 12;
        public float[] Values1D => new[] { m00, m01, m02, m10, m11, m12, m20, m21, m22, m30, m31, m32 };
        public float[,] Values => new float[,] { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 }, { m30, m31, m32 } };
        public float[] ToArray() => Values1D;
        public IEnumerator<float> GetEnumerator() => ((IEnumerable<float>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public vec3 Column0 { get => new vec3(m00, m01, m02); set { m00 = value.x; m01 = value.y; m02 = value.z; } }
        public vec3 Column1 { get => new vec3(m10, m11, m12); set { m10 = value.x; m11 = value.y; m12 = value.z; } }
        public vec3 Column2 { get => new vec3(m20, m21, m22); set { m20 = value.x; m21 = value.y; m22 = value.z; } }
        public vec3 Column3 { get => new vec3(m30, m31, m32); set { m30 = value.x; m31 = value.y; m32 = value.z; } }
        public vec4 Row0 { get => new vec4(m00, m10, m20, m30); set { m00 = value.x; m10 = value.y; m20 = value.z; m30 = value.w; } }
        public vec4 Row1 { get => new vec4(m01, m11, m21, m31); set { m01 = value.x; m11 = value.y; m21 = value.z; m31 = value.w; } }
        public vec4 Row2 { get => new vec4(m02, m12, m22, m32); set { m02 = value.x; m12 = value.y; m22 = value.z; m32 = value.w; } }
        public static vec3 operator *(mat4x3 m, vec4 v) => new vec3(m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30 * v.w, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31 * v.w, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32 * v.w);
        public static mat4x3 operator *(mat4x3 m, float s) => new mat4x3(m.m00 * s, m.m01 * s, m.m02 * s, m.m10 * s, m.m11 * s, m.m12 * s, m.m20 * s, m.m21 * s, m.m22 * s, m.m30 * s, m.m31 * s, m.m32 * s);
        public static mat4x3 operator +(mat4x3 a, mat4x3 b) => new mat4x3(a.m00 + b.m00, a.m01 + b.m01, a.m02 + b.m02, a.m10 + b.m10, a.m11 + b.m11, a.m12 + b.m12, a.m20 + b.m20, a.m21 + b.m21, a.m22 + b.m22, a.m30 + b.m30, a.m31 + b.m31, a.m32 + b.m32);
        public static mat4x3 operator -(mat4x3 a, mat4x3 b) => new mat4x3(a.m00 - b.m00, a.m01 - b.m01, a.m02 - b.m02, a.m10 - b.m10, a.m11 - b.m11, a.m12 - b.m12, a.m20 - b.m20, a.m21 - b.m21, a.m22 - b.m22, a.m30 - b.m30, a.m31 - b.m31, a.m32 - b.m32);
        public static bool operator ==(mat4x3 l, mat4x3 r) => l.Equals(r);
        public static bool operator !=(mat4x3 l, mat4x3 r) => !l.Equals(r);
        public bool Equals(mat4x3 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m02.Equals(o.m02) && m10.Equals(o.m10) && m11.Equals(o.m11) && m12.Equals(o.m12) && m20.Equals(o.m20) && m21.Equals(o.m21) && m22.Equals(o.m22) && m30.Equals(o.m30) && m31.Equals(o.m31) && m32.Equals(o.m32);
        public override bool Equals(object obj) => obj is mat4x3 o && Equals(o);
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
        public static explicit operator dmat4x3(mat4x3 m) => new dmat4x3((double)m.m00, (double)m.m01, (double)m.m02, (double)m.m10, (double)m.m11, (double)m.m12, (double)m.m20, (double)m.m21, (double)m.m22, (double)m.m30, (double)m.m31, (double)m.m32);
    }

    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct dmat3 : IReadOnlyList<double>, IEquatable<dmat3>
    {
        public double m00, m01, m02, m10, m11, m12, m20, m21, m22;
        public dmat3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m20 = m20; this.m21 = m21; this.m22 = m22;
        }
        public dmat3(dvec3 c0, dvec3 c1, dvec3 c2)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m10 = c1.x; m11 = c1.y; m12 = c1.z; m20 = c2.x; m21 = c2.y; m22 = c2.z;
        }
        public dmat3(dmat4 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22;
        }
        public dmat3(dmat4x3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22;
        }
        public static dmat3 Zero => default;
        public static dmat3 Identity => new dmat3(1, 0, 0, 0, 1, 0, 0, 0, 1);
        /// <summary>The rotation this matrix holds, as a quaternion.</summary>
        public dquat ToQuaternion => dquat.FromMat3(this);
        public double this[int c, int r]
        {
            get => this[c * 3 + r];
            set => this[c * 3 + r] = value;
        }
        public double this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m02, 3 => m10, 4 => m11, 5 => m12, 6 => m20, 7 => m21, 8 => m22, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m10 = value; break; case 4: m11 = value; break; case 5: m12 = value; break; case 6: m20 = value; break; case 7: m21 = value; break; case 8: m22 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 9;
        public double[] Values1D => new[] { m00, m01, m02, m10, m11, m12, m20, m21, m22 };
        public double[,] Values => new double[,] { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 } };
        public double[] ToArray() => Values1D;
        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public dvec3 Column0 { get => new dvec3(m00, m01, m02); set { m00 = value.x; m01 = value.y; m02 = value.z; } }
        public dvec3 Column1 { get => new dvec3(m10, m11, m12); set { m10 = value.x; m11 = value.y; m12 = value.z; } }
        public dvec3 Column2 { get => new dvec3(m20, m21, m22); set { m20 = value.x; m21 = value.y; m22 = value.z; } }
        public dvec3 Row0 { get => new dvec3(m00, m10, m20); set { m00 = value.x; m10 = value.y; m20 = value.z; } }
        public dvec3 Row1 { get => new dvec3(m01, m11, m21); set { m01 = value.x; m11 = value.y; m21 = value.z; } }
        public dvec3 Row2 { get => new dvec3(m02, m12, m22); set { m02 = value.x; m12 = value.y; m22 = value.z; } }
        public dmat3 Transposed => new dmat3(m00, m10, m20, m01, m11, m21, m02, m12, m22);
        public double Determinant => (double)MatrixMath.Determinant(Values1D, 3);
        public dmat3 Inverse => new dmat3(MatrixMath.Inverse(Values1D, 3).Select(v => (double)v).ToArray());
        private dmat3(double[] v) : this() { for (int i = 0; i < 9; i++) this[i] = v[i]; }
        public static dvec3 operator *(dmat3 m, dvec3 v) => new dvec3(m.m00 * v.x + m.m10 * v.y + m.m20 * v.z, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z);
        public static dmat3 operator *(dmat3 a, dmat3 b) => new dmat3(a.m00 * b.m00 + a.m10 * b.m01 + a.m20 * b.m02, a.m01 * b.m00 + a.m11 * b.m01 + a.m21 * b.m02, a.m02 * b.m00 + a.m12 * b.m01 + a.m22 * b.m02, a.m00 * b.m10 + a.m10 * b.m11 + a.m20 * b.m12, a.m01 * b.m10 + a.m11 * b.m11 + a.m21 * b.m12, a.m02 * b.m10 + a.m12 * b.m11 + a.m22 * b.m12, a.m00 * b.m20 + a.m10 * b.m21 + a.m20 * b.m22, a.m01 * b.m20 + a.m11 * b.m21 + a.m21 * b.m22, a.m02 * b.m20 + a.m12 * b.m21 + a.m22 * b.m22);
        public static dmat3 operator *(dmat3 m, double s) => new dmat3(m.m00 * s, m.m01 * s, m.m02 * s, m.m10 * s, m.m11 * s, m.m12 * s, m.m20 * s, m.m21 * s, m.m22 * s);
        public static dmat3 operator +(dmat3 a, dmat3 b) => new dmat3(a.m00 + b.m00, a.m01 + b.m01, a.m02 + b.m02, a.m10 + b.m10, a.m11 + b.m11, a.m12 + b.m12, a.m20 + b.m20, a.m21 + b.m21, a.m22 + b.m22);
        public static dmat3 operator -(dmat3 a, dmat3 b) => new dmat3(a.m00 - b.m00, a.m01 - b.m01, a.m02 - b.m02, a.m10 - b.m10, a.m11 - b.m11, a.m12 - b.m12, a.m20 - b.m20, a.m21 - b.m21, a.m22 - b.m22);
        public static bool operator ==(dmat3 l, dmat3 r) => l.Equals(r);
        public static bool operator !=(dmat3 l, dmat3 r) => !l.Equals(r);
        public bool Equals(dmat3 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m02.Equals(o.m02) && m10.Equals(o.m10) && m11.Equals(o.m11) && m12.Equals(o.m12) && m20.Equals(o.m20) && m21.Equals(o.m21) && m22.Equals(o.m22);
        public override bool Equals(object obj) => obj is dmat3 o && Equals(o);
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
        public static explicit operator mat3(dmat3 m) => new mat3((float)m.m00, (float)m.m01, (float)m.m02, (float)m.m10, (float)m.m11, (float)m.m12, (float)m.m20, (float)m.m21, (float)m.m22);
        public static dmat3 RotateX(double angle) { var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var m = Identity; m.m11 = c; m.m12 = s; m.m21 = -s; m.m22 = c; return m; }
        public static dmat3 RotateY(double angle) { var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var m = Identity; m.m00 = c; m.m02 = -s; m.m20 = s; m.m22 = c; return m; }
        public static dmat3 RotateZ(double angle) { var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var m = Identity; m.m00 = c; m.m01 = s; m.m10 = -s; m.m11 = c; return m; }
        public static dmat3 Rotate(double angle, dvec3 axis)
        {
            var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var t = 1 - c; var a = axis.Normalized; var m = Identity;
            m.m00 = c + t * a.x * a.x; m.m01 = t * a.x * a.y + s * a.z; m.m02 = t * a.x * a.z - s * a.y;
            m.m10 = t * a.x * a.y - s * a.z; m.m11 = c + t * a.y * a.y; m.m12 = t * a.y * a.z + s * a.x;
            m.m20 = t * a.x * a.z + s * a.y; m.m21 = t * a.y * a.z - s * a.x; m.m22 = c + t * a.z * a.z;
            return m;
        }
    }

    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct dmat4 : IReadOnlyList<double>, IEquatable<dmat4>
    {
        public double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public dmat4(double m00, double m01, double m02, double m03, double m10, double m11, double m12, double m13, double m20, double m21, double m22, double m23, double m30, double m31, double m32, double m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03; this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13; this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23; this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }
        public dmat4(dvec4 c0, dvec4 c1, dvec4 c2, dvec4 c3)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m03 = c0.w; m10 = c1.x; m11 = c1.y; m12 = c1.z; m13 = c1.w; m20 = c2.x; m21 = c2.y; m22 = c2.z; m23 = c2.w; m30 = c3.x; m31 = c3.y; m32 = c3.z; m33 = c3.w;
        }
        public dmat4(dvec3 c0, dvec3 c1, dvec3 c2, dvec3 c3)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m03 = 0; m10 = c1.x; m11 = c1.y; m12 = c1.z; m13 = 0; m20 = c2.x; m21 = c2.y; m22 = c2.z; m23 = 0; m30 = c3.x; m31 = c3.y; m32 = c3.z; m33 = 1;
        }
        public dmat4(dvec3 c0, dvec3 c1, dvec3 c2)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m03 = 0; m10 = c1.x; m11 = c1.y; m12 = c1.z; m13 = 0; m20 = c2.x; m21 = c2.y; m22 = c2.z; m23 = 0; m30 = 0; m31 = 0; m32 = 0; m33 = 1;
        }
        public dmat4(dmat4 m)
        {
            this = m;
        }
        public dmat4(dmat3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m03 = 0; m10 = m.m10; m11 = m.m11; m12 = m.m12; m13 = 0; m20 = m.m20; m21 = m.m21; m22 = m.m22; m23 = 0; m30 = 0; m31 = 0; m32 = 0; m33 = 1;
        }
        public dmat4(dmat4x3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m03 = 0; m10 = m.m10; m11 = m.m11; m12 = m.m12; m13 = 0; m20 = m.m20; m21 = m.m21; m22 = m.m22; m23 = 0; m30 = m.m30; m31 = m.m31; m32 = m.m32; m33 = 1;
        }
        public static dmat4 Zero => default;
        public static dmat4 Identity => new dmat4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        public double this[int c, int r]
        {
            get => this[c * 4 + r];
            set => this[c * 4 + r] = value;
        }
        public double this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m02, 3 => m03, 4 => m10, 5 => m11, 6 => m12, 7 => m13, 8 => m20, 9 => m21, 10 => m22, 11 => m23, 12 => m30, 13 => m31, 14 => m32, 15 => m33, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break; case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break; case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break; case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; case 15: m33 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 16;
        public double[] Values1D => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };
        public double[,] Values => new double[,] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { m30, m31, m32, m33 } };
        public double[] ToArray() => Values1D;
        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public dvec4 Column0 { get => new dvec4(m00, m01, m02, m03); set { m00 = value.x; m01 = value.y; m02 = value.z; m03 = value.w; } }
        public dvec4 Column1 { get => new dvec4(m10, m11, m12, m13); set { m10 = value.x; m11 = value.y; m12 = value.z; m13 = value.w; } }
        public dvec4 Column2 { get => new dvec4(m20, m21, m22, m23); set { m20 = value.x; m21 = value.y; m22 = value.z; m23 = value.w; } }
        public dvec4 Column3 { get => new dvec4(m30, m31, m32, m33); set { m30 = value.x; m31 = value.y; m32 = value.z; m33 = value.w; } }
        public dvec4 Row0 { get => new dvec4(m00, m10, m20, m30); set { m00 = value.x; m10 = value.y; m20 = value.z; m30 = value.w; } }
        public dvec4 Row1 { get => new dvec4(m01, m11, m21, m31); set { m01 = value.x; m11 = value.y; m21 = value.z; m31 = value.w; } }
        public dvec4 Row2 { get => new dvec4(m02, m12, m22, m32); set { m02 = value.x; m12 = value.y; m22 = value.z; m32 = value.w; } }
        public dvec4 Row3 { get => new dvec4(m03, m13, m23, m33); set { m03 = value.x; m13 = value.y; m23 = value.z; m33 = value.w; } }
        public dmat4 Transposed => new dmat4(m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33);
        public double Determinant => (double)MatrixMath.Determinant(Values1D, 4);
        public dmat4 Inverse => new dmat4(MatrixMath.Inverse(Values1D, 4).Select(v => (double)v).ToArray());
        private dmat4(double[] v) : this() { for (int i = 0; i < 16; i++) this[i] = v[i]; }
        public static dvec4 operator *(dmat4 m, dvec4 v) => new dvec4(m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30 * v.w, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31 * v.w, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32 * v.w, m.m03 * v.x + m.m13 * v.y + m.m23 * v.z + m.m33 * v.w);
        public static dmat4 operator *(dmat4 a, dmat4 b) => new dmat4(a.m00 * b.m00 + a.m10 * b.m01 + a.m20 * b.m02 + a.m30 * b.m03, a.m01 * b.m00 + a.m11 * b.m01 + a.m21 * b.m02 + a.m31 * b.m03, a.m02 * b.m00 + a.m12 * b.m01 + a.m22 * b.m02 + a.m32 * b.m03, a.m03 * b.m00 + a.m13 * b.m01 + a.m23 * b.m02 + a.m33 * b.m03, a.m00 * b.m10 + a.m10 * b.m11 + a.m20 * b.m12 + a.m30 * b.m13, a.m01 * b.m10 + a.m11 * b.m11 + a.m21 * b.m12 + a.m31 * b.m13, a.m02 * b.m10 + a.m12 * b.m11 + a.m22 * b.m12 + a.m32 * b.m13, a.m03 * b.m10 + a.m13 * b.m11 + a.m23 * b.m12 + a.m33 * b.m13, a.m00 * b.m20 + a.m10 * b.m21 + a.m20 * b.m22 + a.m30 * b.m23, a.m01 * b.m20 + a.m11 * b.m21 + a.m21 * b.m22 + a.m31 * b.m23, a.m02 * b.m20 + a.m12 * b.m21 + a.m22 * b.m22 + a.m32 * b.m23, a.m03 * b.m20 + a.m13 * b.m21 + a.m23 * b.m22 + a.m33 * b.m23, a.m00 * b.m30 + a.m10 * b.m31 + a.m20 * b.m32 + a.m30 * b.m33, a.m01 * b.m30 + a.m11 * b.m31 + a.m21 * b.m32 + a.m31 * b.m33, a.m02 * b.m30 + a.m12 * b.m31 + a.m22 * b.m32 + a.m32 * b.m33, a.m03 * b.m30 + a.m13 * b.m31 + a.m23 * b.m32 + a.m33 * b.m33);
        public static dmat4 operator *(dmat4 m, double s) => new dmat4(m.m00 * s, m.m01 * s, m.m02 * s, m.m03 * s, m.m10 * s, m.m11 * s, m.m12 * s, m.m13 * s, m.m20 * s, m.m21 * s, m.m22 * s, m.m23 * s, m.m30 * s, m.m31 * s, m.m32 * s, m.m33 * s);
        public static dmat4 operator /(dmat4 m, double s) => new dmat4(m.m00 / s, m.m01 / s, m.m02 / s, m.m03 / s, m.m10 / s, m.m11 / s, m.m12 / s, m.m13 / s, m.m20 / s, m.m21 / s, m.m22 / s, m.m23 / s, m.m30 / s, m.m31 / s, m.m32 / s, m.m33 / s);
        public static dmat4 operator +(dmat4 a, dmat4 b) => new dmat4(a.m00 + b.m00, a.m01 + b.m01, a.m02 + b.m02, a.m03 + b.m03, a.m10 + b.m10, a.m11 + b.m11, a.m12 + b.m12, a.m13 + b.m13, a.m20 + b.m20, a.m21 + b.m21, a.m22 + b.m22, a.m23 + b.m23, a.m30 + b.m30, a.m31 + b.m31, a.m32 + b.m32, a.m33 + b.m33);
        public static dmat4 operator -(dmat4 a, dmat4 b) => new dmat4(a.m00 - b.m00, a.m01 - b.m01, a.m02 - b.m02, a.m03 - b.m03, a.m10 - b.m10, a.m11 - b.m11, a.m12 - b.m12, a.m13 - b.m13, a.m20 - b.m20, a.m21 - b.m21, a.m22 - b.m22, a.m23 - b.m23, a.m30 - b.m30, a.m31 - b.m31, a.m32 - b.m32, a.m33 - b.m33);
        public static bool operator ==(dmat4 l, dmat4 r) => l.Equals(r);
        public static bool operator !=(dmat4 l, dmat4 r) => !l.Equals(r);
        public bool Equals(dmat4 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m02.Equals(o.m02) && m03.Equals(o.m03) && m10.Equals(o.m10) && m11.Equals(o.m11) && m12.Equals(o.m12) && m13.Equals(o.m13) && m20.Equals(o.m20) && m21.Equals(o.m21) && m22.Equals(o.m22) && m23.Equals(o.m23) && m30.Equals(o.m30) && m31.Equals(o.m31) && m32.Equals(o.m32) && m33.Equals(o.m33);
        public override bool Equals(object obj) => obj is dmat4 o && Equals(o);
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
        public static explicit operator mat4(dmat4 m) => new mat4((float)m.m00, (float)m.m01, (float)m.m02, (float)m.m03, (float)m.m10, (float)m.m11, (float)m.m12, (float)m.m13, (float)m.m20, (float)m.m21, (float)m.m22, (float)m.m23, (float)m.m30, (float)m.m31, (float)m.m32, (float)m.m33);
        public static dmat4 Translate(double x, double y, double z) { var m = Identity; m.m30 = x; m.m31 = y; m.m32 = z; return m; }
        public static dmat4 Translate(dvec3 v) => Translate(v.x, v.y, v.z);
        public static dmat4 Scale(double x, double y, double z) { var m = Identity; m.m00 = x; m.m11 = y; m.m22 = z; return m; }
        public static dmat4 Scale(dvec3 v) => Scale(v.x, v.y, v.z);
        public static dmat4 Scale(double s) => Scale(s, s, s);
        public static dmat4 RotateX(double angle) { var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var m = Identity; m.m11 = c; m.m12 = s; m.m21 = -s; m.m22 = c; return m; }
        public static dmat4 RotateY(double angle) { var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var m = Identity; m.m00 = c; m.m02 = -s; m.m20 = s; m.m22 = c; return m; }
        public static dmat4 RotateZ(double angle) { var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var m = Identity; m.m00 = c; m.m01 = s; m.m10 = -s; m.m11 = c; return m; }
        public static dmat4 Rotate(double angle, dvec3 axis)
        {
            var c = (double)Math.Cos(angle); var s = (double)Math.Sin(angle); var t = 1 - c; var a = axis.Normalized; var m = Identity;
            m.m00 = c + t * a.x * a.x; m.m01 = t * a.x * a.y + s * a.z; m.m02 = t * a.x * a.z - s * a.y;
            m.m10 = t * a.x * a.y - s * a.z; m.m11 = c + t * a.y * a.y; m.m12 = t * a.y * a.z + s * a.x;
            m.m20 = t * a.x * a.z + s * a.y; m.m21 = t * a.y * a.z - s * a.x; m.m22 = c + t * a.z * a.z;
            return m;
        }
    }

    /// <summary>Column-major: m[c, r] / field mCR is column c, row r.</summary>
    [Serializable]
    public struct dmat4x3 : IReadOnlyList<double>, IEquatable<dmat4x3>
    {
        public double m00, m01, m02, m10, m11, m12, m20, m21, m22, m30, m31, m32;
        public dmat4x3(double m00, double m01, double m02, double m10, double m11, double m12, double m20, double m21, double m22, double m30, double m31, double m32)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m30 = m30; this.m31 = m31; this.m32 = m32;
        }
        public dmat4x3(dvec3 c0, dvec3 c1, dvec3 c2, dvec3 c3)
        {
            m00 = c0.x; m01 = c0.y; m02 = c0.z; m10 = c1.x; m11 = c1.y; m12 = c1.z; m20 = c2.x; m21 = c2.y; m22 = c2.z; m30 = c3.x; m31 = c3.y; m32 = c3.z;
        }
        public dmat4x3(dmat3 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22; m30 = 0; m31 = 0; m32 = 0;
        }
        public dmat4x3(dmat4 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02; m10 = m.m10; m11 = m.m11; m12 = m.m12; m20 = m.m20; m21 = m.m21; m22 = m.m22; m30 = m.m30; m31 = m.m31; m32 = m.m32;
        }
        public static dmat4x3 Zero => default;
        public double this[int c, int r]
        {
            get => this[c * 3 + r];
            set => this[c * 3 + r] = value;
        }
        public double this[int index]
        {
            get => index switch { 0 => m00, 1 => m01, 2 => m02, 3 => m10, 4 => m11, 5 => m12, 6 => m20, 7 => m21, 8 => m22, 9 => m30, 10 => m31, 11 => m32, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
            set { switch (index) { case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m10 = value; break; case 4: m11 = value; break; case 5: m12 = value; break; case 6: m20 = value; break; case 7: m21 = value; break; case 8: m22 = value; break; case 9: m30 = value; break; case 10: m31 = value; break; case 11: m32 = value; break; default: throw new ArgumentOutOfRangeException(nameof(index)); } }
        }
        public int Count => 12;
        public double[] Values1D => new[] { m00, m01, m02, m10, m11, m12, m20, m21, m22, m30, m31, m32 };
        public double[,] Values => new double[,] { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 }, { m30, m31, m32 } };
        public double[] ToArray() => Values1D;
        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)Values1D).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public dvec3 Column0 { get => new dvec3(m00, m01, m02); set { m00 = value.x; m01 = value.y; m02 = value.z; } }
        public dvec3 Column1 { get => new dvec3(m10, m11, m12); set { m10 = value.x; m11 = value.y; m12 = value.z; } }
        public dvec3 Column2 { get => new dvec3(m20, m21, m22); set { m20 = value.x; m21 = value.y; m22 = value.z; } }
        public dvec3 Column3 { get => new dvec3(m30, m31, m32); set { m30 = value.x; m31 = value.y; m32 = value.z; } }
        public dvec4 Row0 { get => new dvec4(m00, m10, m20, m30); set { m00 = value.x; m10 = value.y; m20 = value.z; m30 = value.w; } }
        public dvec4 Row1 { get => new dvec4(m01, m11, m21, m31); set { m01 = value.x; m11 = value.y; m21 = value.z; m31 = value.w; } }
        public dvec4 Row2 { get => new dvec4(m02, m12, m22, m32); set { m02 = value.x; m12 = value.y; m22 = value.z; m32 = value.w; } }
        public static dvec3 operator *(dmat4x3 m, dvec4 v) => new dvec3(m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30 * v.w, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31 * v.w, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32 * v.w);
        public static dmat4x3 operator *(dmat4x3 m, double s) => new dmat4x3(m.m00 * s, m.m01 * s, m.m02 * s, m.m10 * s, m.m11 * s, m.m12 * s, m.m20 * s, m.m21 * s, m.m22 * s, m.m30 * s, m.m31 * s, m.m32 * s);
        public static dmat4x3 operator +(dmat4x3 a, dmat4x3 b) => new dmat4x3(a.m00 + b.m00, a.m01 + b.m01, a.m02 + b.m02, a.m10 + b.m10, a.m11 + b.m11, a.m12 + b.m12, a.m20 + b.m20, a.m21 + b.m21, a.m22 + b.m22, a.m30 + b.m30, a.m31 + b.m31, a.m32 + b.m32);
        public static dmat4x3 operator -(dmat4x3 a, dmat4x3 b) => new dmat4x3(a.m00 - b.m00, a.m01 - b.m01, a.m02 - b.m02, a.m10 - b.m10, a.m11 - b.m11, a.m12 - b.m12, a.m20 - b.m20, a.m21 - b.m21, a.m22 - b.m22, a.m30 - b.m30, a.m31 - b.m31, a.m32 - b.m32);
        public static bool operator ==(dmat4x3 l, dmat4x3 r) => l.Equals(r);
        public static bool operator !=(dmat4x3 l, dmat4x3 r) => !l.Equals(r);
        public bool Equals(dmat4x3 o) => m00.Equals(o.m00) && m01.Equals(o.m01) && m02.Equals(o.m02) && m10.Equals(o.m10) && m11.Equals(o.m11) && m12.Equals(o.m12) && m20.Equals(o.m20) && m21.Equals(o.m21) && m22.Equals(o.m22) && m30.Equals(o.m30) && m31.Equals(o.m31) && m32.Equals(o.m32);
        public override bool Equals(object obj) => obj is dmat4x3 o && Equals(o);
        public override int GetHashCode() { var h = new HashCode(); foreach (var v in Values1D) h.Add(v); return h.ToHashCode(); }
        public override string ToString() => string.Join(", ", Values1D);
        public static explicit operator mat4x3(dmat4x3 m) => new mat4x3((float)m.m00, (float)m.m01, (float)m.m02, (float)m.m10, (float)m.m11, (float)m.m12, (float)m.m20, (float)m.m21, (float)m.m22, (float)m.m30, (float)m.m31, (float)m.m32);
    }

    /// <summary>Determinant and inverse of a square column-major matrix (Gauss-Jordan with partial pivoting).</summary>
    internal static class MatrixMath
    {
        /// <summary>
        /// Determinants here come from elimination in double and are then cast back. GlmSharp
        /// instead expands cofactors in the matrix's own element type, so float results can differ
        /// in the last bits. A zero pivot returns exactly 0.
        /// </summary>
        public static double Determinant<T>(T[] values, int n) where T : struct, IConvertible
        {
            var a = values.Select(v => v.ToDouble(null)).ToArray();
            double det = 1;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                    if (Math.Abs(a[col * n + r]) > Math.Abs(a[col * n + pivot])) pivot = r;
                if (a[col * n + pivot] == 0) return 0;
                if (pivot != col) { SwapRows(a, n, pivot, col); det = -det; }
                det *= a[col * n + col];
                for (int r = col + 1; r < n; r++)
                {
                    double f = a[col * n + r] / a[col * n + col];
                    for (int c = col; c < n; c++) a[c * n + r] -= f * a[c * n + col];
                }
            }
            return det;
        }

        /// <summary>
        /// Inverses use Gauss-Jordan in double rather than GlmSharp's closed-form adjugate over
        /// determinant, so entries can differ slightly. No pivot is checked, so a singular matrix
        /// divides by zero and gives Infinity or NaN entries rather than an exception.
        /// </summary>
        public static double[] Inverse<T>(T[] values, int n) where T : struct, IConvertible
        {
            var a = values.Select(v => v.ToDouble(null)).ToArray();
            var inv = new double[n * n];
            for (int i = 0; i < n; i++) inv[i * n + i] = 1;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                    if (Math.Abs(a[col * n + r]) > Math.Abs(a[col * n + pivot])) pivot = r;
                if (pivot != col) { SwapRows(a, n, pivot, col); SwapRows(inv, n, pivot, col); }
                double d = a[col * n + col];
                for (int c = 0; c < n; c++) { a[c * n + col] /= d; inv[c * n + col] /= d; }
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double f = a[col * n + r];
                    for (int c = 0; c < n; c++) { a[c * n + r] -= f * a[c * n + col]; inv[c * n + r] -= f * inv[c * n + col]; }
                }
            }
            return inv;
        }

        private static void SwapRows(double[] a, int n, int r1, int r2)
        {
            for (int c = 0; c < n; c++) (a[c * n + r1], a[c * n + r2]) = (a[c * n + r2], a[c * n + r1]);
        }
    }
}
