// Stands in for the value types of the EltadorVRayConv scene conversion library (colour, vector, 3x3 matrix,
// transform) that VrsceneExporter fills. Plain data; the scene writer turns them into V-Ray's Color/Vector/Transform.
namespace EltadorVRayConv
{
    public struct ApiColor
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static ApiColor White => new ApiColor { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public struct ApiVector
    {
        public float x;
        public float y;
        public float z;

        public ApiVector(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// mCR: column C, row R. Each column is one axis of the transformed frame, the order V-Ray's Matrix(...) takes.
    /// </summary>
    public struct ApiMatrix
    {
        public float m00, m01, m02;
        public float m10, m11, m12;
        public float m20, m21, m22;

        public static ApiMatrix Identity => new ApiMatrix { m00 = 1f, m11 = 1f, m22 = 1f };
    }

    public struct ApiTransform
    {
        public ApiMatrix Matrix;
        public ApiVector Offset;

        public static ApiTransform Identity => new ApiTransform { Matrix = ApiMatrix.Identity };
    }
}
