/*
 * Extension helpers over GlmSharp types. They convert matrices and vectors between float and
 * double precision, read and write the translation held in a matrix's fourth column, and flatten
 * index triples into plain int arrays. They also compare values within a tolerance, round
 * components, and transform points by a 4x4 matrix. Each helper stands alone: none keeps state,
 * and none needs another to be called first.
 */
using System;
using System.Linq;

namespace Eltador.ExtensionMethods
{
    public static class GlmExtensionMethods
    {
        public static bool IsMirrored(this GlmSharp.dmat4 transform)
        {
            // The dmat3 keeps only the upper-left 3x3 linear part, so translation is ignored. A
            // negative determinant means that part flips handedness: a scale of (-1, 1, 1) gives
            // -1. A singular matrix (determinant 0) reports false.
            var m = new GlmSharp.dmat3(transform);
            var determinant = m.Determinant;
            return determinant < 0;
        }

        public static GlmSharp.mat4 ToFloatMat4(this GlmSharp.dmat4 value)
        {
            // Each column is narrowed to float separately, so precision beyond float is lost. The
            // reverse conversions below widen without loss.
            return new GlmSharp.mat4(
                (GlmSharp.vec4)value.Column0,
                (GlmSharp.vec4)value.Column1,
                (GlmSharp.vec4)value.Column2,
                (GlmSharp.vec4)value.Column3
            );
        }

        public static GlmSharp.dmat4 ToDoubleMat4(this GlmSharp.mat4 value)
        {
            return new GlmSharp.dmat4(
                (GlmSharp.dvec4)value.Column0,
                (GlmSharp.dvec4)value.Column1,
                (GlmSharp.dvec4)value.Column2,
                (GlmSharp.dvec4)value.Column3
            );
        }

        public static GlmSharp.dmat3 ToDoubleMat3(this GlmSharp.mat3 value)
        {
            return new GlmSharp.dmat3(
                (GlmSharp.dvec3)value.Column0,
                (GlmSharp.dvec3)value.Column1,
                (GlmSharp.dvec3)value.Column2
            );
        }

        public static GlmSharp.mat3 ToFloatMat3(this GlmSharp.dmat3 value)
        {
            return new GlmSharp.mat3(
                (GlmSharp.vec3)value.Column0,
                (GlmSharp.vec3)value.Column1,
                (GlmSharp.vec3)value.Column2
            );
        }

        public static GlmSharp.vec3 GetTranslation(this GlmSharp.mat4 value)
        {
            // Translation sits in xyz of the fourth column because GlmSharp stores matrices by
            // column.
            return value.Column3.xyz;
        }

        public static GlmSharp.dvec3 GetTranslation(this GlmSharp.dmat4 value)
        {
            return value.Column3.xyz;
        }

        public static void SetTranslation(this ref GlmSharp.mat4 value, GlmSharp.vec3 translation)
        {
            // The matrix is passed by ref, so the caller's variable is changed in place. The
            // existing w component (index 3) of the fourth column is kept rather than reset to 1.
            value.Column3 = new GlmSharp.vec4(translation, value.Column3[3]);
        }

        public static void SetTranslation(this ref GlmSharp.dmat4 value, GlmSharp.dvec3 translation)
        {
            value.Column3 = new GlmSharp.dvec4(translation, value.Column3[3]);
        }

        public static GlmSharp.vec4 ToFloatVec4(this GlmSharp.dvec4 value)
        {
            return (GlmSharp.vec4)value;
        }

        public static GlmSharp.vec3 ToFloatVec3(this GlmSharp.dvec3 value)
        {
            return (GlmSharp.vec3)value;
        }

        public static GlmSharp.vec2 ToFloatVec2(this GlmSharp.dvec2 value)
        {
            return (GlmSharp.vec2)value;
        }

        public static GlmSharp.vec3[] ToFloatVec3(this GlmSharp.dvec3[] values)
        {
            // Array.ConvertAll builds a new array of the same length and throws on a null array.
            return Array.ConvertAll(values, ToFloatVec3);
        }

        public static GlmSharp.vec2[] ToFloatVec2(this GlmSharp.dvec2[] values)
        {
            return Array.ConvertAll(values, ToFloatVec2);
        }

        public static GlmSharp.mat4 ToMat4(this float[] values)
        {
            // At least 16 elements are required, or indexing throws. Each consecutive group of
            // four fills one column, so values[12..14] become the translation.
            return new GlmSharp.mat4(
                values[0], values[1], values[2], values[3],
                values[4], values[5], values[6], values[7],
                values[8], values[9], values[10], values[11],
                values[12], values[13], values[14], values[15]);
        }

        /// <summary>
        /// e.g. convert ivec3 to int
        /// This is useful for passing mesh data to native code
        /// </summary>
        public static int[] Flatten(this GlmSharp.ivec3[] values)
        {
            // The output holds three ints per vector. j advances by 3, so vector i lands at
            // indices 3i to 3i+2: [(1,2,3),(4,5,6)] becomes [1,2,3,4,5,6].
            var flattened = new int[values.Length * 3];
            for (int i = 0, j = 0; i < values.Length; ++i, j += 3)
            {
                flattened[j] = values[i].x;
                flattened[j + 1] = values[i].y;
                flattened[j + 2] = values[i].z;
            }
            return flattened;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.dvec3 lhs,
            GlmSharp.dvec3 rhs,
            double epsilon = 0.0001)
        {
            // The Euclidean distance must be strictly below epsilon: (0,0,0) against (0,0,0.00005)
            // gives 0.00005 < 0.0001, so true. A distance exactly equal to epsilon gives false.
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.dvec2 lhs,
            GlmSharp.dvec2 rhs,
            double epsilon = 0.0001)
        {
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.dquat lhs,
            GlmSharp.dquat rhs,
            double epsilon = 0.0001)
        {
            // Quaternions are compared component by component as 4-vectors, so q and -q count as
            // different here even though they give the same rotation.
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.vec4 lhs,
            GlmSharp.vec4 rhs,
            float epsilon = 0.0001f)
        {
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.vec3 lhs,
            GlmSharp.vec3 rhs,
            float epsilon = 0.0001f)
        {
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.vec2 lhs,
            GlmSharp.vec2 rhs,
            float epsilon = 0.0001f)
        {
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.quat lhs,
            GlmSharp.quat rhs,
            float epsilon = 0.0001f)
        {
            return (lhs - rhs).Length < epsilon;
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.mat4 lhs,
            GlmSharp.mat4 rhs,
            float epsilon = 0.0001f)
        {
            // Matrices are compared per element through the 0–15 linear indexer. Every element
            // must differ by less than epsilon, unlike the vector overloads, which bound the
            // overall length.
            return Enumerable.Range(0, 16).All(i => Math.Abs(lhs[i] - rhs[i]) < epsilon);
        }

        public static bool ApproximatelyEqual(
            this GlmSharp.dmat4 lhs,
            GlmSharp.dmat4 rhs,
            double epsilon = 0.0001)
        {
            return Enumerable.Range(0, 16).All(i => Math.Abs(lhs[i] - rhs[i]) < epsilon);
        }

        public static GlmSharp.dvec2 Round(this GlmSharp.dvec2 vec, int decimals)
        {
            // Math.Round defaults to rounding halves to even, so 2.5 at 0 decimals gives 2.
            // decimals must be 0–15, or Math.Round throws.
            return new GlmSharp.dvec2(Math.Round(vec.x, decimals), Math.Round(vec.y, decimals));
        }

        public static GlmSharp.dvec3 Round(this GlmSharp.dvec3 vec, int decimals)
        {
            // x and y are rounded through the dvec2 overload, and z is rounded separately with the
            // same rules.
            return new GlmSharp.dvec3(vec.xy.Round(decimals), Math.Round(vec.z, decimals));
        }


        public static GlmSharp.vec3 ApplyTransform(this GlmSharp.vec3 vec, GlmSharp.mat4 matrix)
        {
            // w = 1 treats the vector as a point, so the matrix's translation applies. The
            // result's w is dropped without division, which only matches a true projection when
            // the matrix keeps w at 1.
            return (matrix * new GlmSharp.vec4(vec, 1f)).xyz;
        }
    }
}
