/*
 * Immutable result of TextureTransformationHelper.DecomposeTransformation: texture width and
 * height, which are the inverses of the matrix scale, and a rotation angle in radians.
 */
namespace Eltador.Materials.Textures
{
    public class DecomposedTransformation
    {
        public DecomposedTransformation(double width, double height, double rotationAngle)
        {
            this.Width = width;
            this.Height = height;
            this.RotationAngle = rotationAngle;
        }

        public double Width { get; }

        public double Height { get; }

        public double RotationAngle { get; }
    }
}
