/*
 * Converts a native transformation into a single-precision GlmSharp matrix by dividing every
 * element by M44, so the result holds 1 in that corner.
 */
using GlmSharp;

namespace SceneModel
{
    internal static class MatrixConversions
    {
        public static mat4 BuildMatrix(Transformation transformation)
        {
            // For example, with M44 = 2 and M41 = 10 the result holds 5. If M44 is zero, the
            // double divisions yield infinity or NaN rather than throwing.
            double w = transformation.M44;
            return new mat4(
                (float)(transformation.M11 / w),
                (float)(transformation.M12 / w),
                (float)(transformation.M13 / w),
                (float)(transformation.M14 / w),
                (float)(transformation.M21 / w),
                (float)(transformation.M22 / w),
                (float)(transformation.M23 / w),
                (float)(transformation.M24 / w),
                (float)(transformation.M31 / w),
                (float)(transformation.M32 / w),
                (float)(transformation.M33 / w),
                (float)(transformation.M34 / w),
                (float)(transformation.M41 / w),
                (float)(transformation.M42 / w),
                (float)(transformation.M43 / w),
                1f
            );
        }
    }
}
