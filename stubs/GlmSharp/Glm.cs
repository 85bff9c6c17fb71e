// Stands in for the GlmSharp NuGet package (not served here): the static glm helper functions, written from the callers in this repo.
using System.Numerics;

namespace GlmSharp
{
    public static class glm
    {
        public static T pi<T>() where T : IFloatingPointConstants<T> => T.Pi;
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
        public static double Clamp(double v, double min, double max) => Math.Clamp(v, min, max);
        public static vec3 Min(vec3 a, vec3 b) => vec3.Min(a, b);
        public static vec3 Max(vec3 a, vec3 b) => vec3.Max(a, b);
        /// <summary>Angle of a 2D vector against the x axis, in radians.</summary>
        public static double Angle(dvec2 v) => v.Angle;
        /// <summary>The 2D vector turned counter-clockwise by angle radians.</summary>
        public static dvec2 Rotated(dvec2 v, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new dvec2(v.x * c - v.y * s, v.x * s + v.y * c);
        }
    }
}
