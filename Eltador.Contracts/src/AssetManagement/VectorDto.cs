/*
 * An immutable three-component float vector. X, Y and Z are read-only and set only by the
 * constructor, so default(VectorDto) stays (0, 0, 0).
 */
namespace Eltador.AssetManagement
{
    using System;

    /// <summary>
    /// A three dimensional vector.
    /// </summary>
    [Serializable]
    public struct VectorDto
    {
        public VectorDto(
            float x,
            float y,
            float z)
            : this()
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public float X { get; }

        public float Y { get; }

        public float Z { get; }
    }
}
