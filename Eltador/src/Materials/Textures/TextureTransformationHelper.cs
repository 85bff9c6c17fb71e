/*
 * Converts between a texture's width, height and rotation angle and a 3 by 3 texture matrix. The
 * matrix is a scale by the inverses of width and height, multiplied by a rotation matrix from
 * Calculator. DecomposeTransformation recovers the scale from the lengths of the first two rows,
 * and the angle from the first row.
 */
namespace Eltador.Materials.Textures
{
    using System;
    using Eltador.ExtensionMethods;
    using GlmSharp;

    public static class TextureTransformationHelper
    {
        /// <summary>
        /// The all-zero matrix marks a texture whose transformation has not been set; compare
        /// against it to detect that case.
        /// </summary>
        public static readonly mat3 UnsetTextureTransformation = mat3.Zero;

        public static mat3 GetTransformation(double width, double height, double angle)
        {
            return GetTransformationDouble(width, height, angle).ToFloatMat3();
        }

        public static dmat3 GetTransformationDouble(DecomposedTransformation transformation)
        {
            return GetTransformationDouble(transformation.Width, transformation.Height, transformation.RotationAngle);
        }

        public static dmat3 GetTransformationDouble(double width, double height, double angle)
        {
            // A width of 2 and a height of 4 give a diagonal of 0.5, 0.25 and 1; a width or height
            // of 0 gives an infinite scale.
            var scaleMatrix = new dmat3(
                1.0f / width, 0, 0,
                0, 1.0f / height, 0,
                0, 0, 1.0f);
            var rotationMatrix = Calculator.GetRotationMatrixFromAngle(angle);

            return scaleMatrix * rotationMatrix;
        }

        public static DecomposedTransformation DecomposeTransformation(dmat3 transformation)
        {
            var scale = new dvec2
            {
                x = transformation.Row0.xy.Length,
                y = transformation.Row1.xy.Length,
            };

            var direction = new dvec2
            {
                x = transformation[0, 0] / scale.x,
                y = transformation[0, 1] / scale.y,
            };
            var angle = Calculator.NormalizeRadian(Math.Atan2(direction.y, direction.x));

            // Width and height are the inverses of the row lengths, so a first row of length 0.5
            // gives a width of 2.
            return new DecomposedTransformation(1.0 / scale.x, 1.0 / scale.y, angle);
        }
    }
}
