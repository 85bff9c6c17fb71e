using GlmSharp;

namespace Eltador.Sollavex.Plugin.Geometry
{
    /// <summary>
    /// The host's model space (millimetres, Z up) against Eltador's world space (metres, Y up).
    /// </summary>
    public static class SollavexSpace
    {
        public const double MetersPerUnit = 0.001;

        // Y and Z are swapped between the host and Eltador.
        public static dmat3 WorldRotation { get; } = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

        // All unit conversions and axis swapping.
        public static dmat4 WorldTransformation { get; } = dmat4.Scale(MetersPerUnit) * new dmat4(WorldRotation);

        public static dmat4 WorldTransformationInverse { get; } = new dmat4(WorldRotation.Transposed) * dmat4.Scale(1.0 / MetersPerUnit);

        /// <summary>
        /// Flips a texture's V axis: the host's image rows run the other way.
        /// </summary>
        public static dmat3 FlippedTextureTransform { get; } = new dmat3(dvec3.UnitX, -dvec3.UnitY, dvec3.UnitZ);
    }
}
