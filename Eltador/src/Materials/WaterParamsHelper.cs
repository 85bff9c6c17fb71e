/*
 * Converts wind between an intensity with an angle in degrees and a 2D direction vector, in both
 * directions. An intensity of 2 at 90 degrees gives about (0, 2), and (0, 2) gives back intensity
 * 2 at 90 degrees.
 */
namespace Eltador.Materials
{
    using System;
    using GlmSharp;

    public static class WaterParamsHelper
    {
        public static dvec2 ConvertWindIntensityAndAngleToDirection(double intensity, double angle)
        {
            var angleRad = Calculator.DegreeToRadian(angle);
            return new dvec2(intensity * Math.Cos(angleRad), intensity * Math.Sin(angleRad));
        }

        public static Tuple<double, double> ConvertWindDirectionToIntensityAndNormalizedAngle(
            double directionX, double directionY)
        {
            var direction = new dvec2(directionX, directionY);
            var intensity = direction.Length;
            var angle = Calculator.NormalizeDegree(Calculator.RadianToDegree(direction.Angle));
            return new Tuple<double, double>(intensity, angle);
        }
    }
}
