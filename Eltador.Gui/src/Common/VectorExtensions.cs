using System;
using System.Windows;
using System.Windows.Media;

namespace Eltador.Common.Gui
{
    /// <summary>
    /// Vector arithmetic for drawing code: vectors transformed as positions, component-wise
    /// scaling and rounding down to whole pixels.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// Applies the transforms in order, treating the vector as a position (translations apply).
        /// </summary>
        public static Vector Transform(this Vector vector, params GeneralTransform[] transforms)
        {
            Point point = (Point)vector;
            foreach (GeneralTransform transform in transforms)
            {
                point = transform.Transform(point);
            }
            return (Vector)point;
        }

        /// <summary>
        /// The transform applied to the vector taken as a position.
        /// </summary>
        public static Point Transform(this GeneralTransform transform, Vector vector)
        {
            return transform.Transform((Point)vector);
        }

        public static Vector Scale(this Vector vector, Vector factors)
        {
            return new Vector(vector.X * factors.X, vector.Y * factors.Y);
        }

        public static Vector Floor(this Vector vector)
        {
            return new Vector(Math.Floor(vector.X), Math.Floor(vector.Y));
        }
    }
}
