/*
 * Converts a diffuse intensity into a scale value, and lux back into an exponent on the same
 * curve. The Compute methods differ only in the base they pass to MapIntensity, and LogScale
 * inverts the SmallMultiplier case.
 */
using System;

namespace MaterialConversion
{
    public static class UnitScale
    {
        private const double MajorMultiplier = 300000;
        private const double SmallMultiplier = 100000;
        private const double MillionMultiplier = 1000000;
        private const double DefaultScale = 1000;
        private const double Exponent = 2;

        public static double ComputeScaleMajor(Priority priority, double diffuseIntensity)
        {
            return MapIntensity(priority, diffuseIntensity, MajorMultiplier);
        }

        public static double ComputeScaleSmall(Priority priority, double diffuseIntensity)
        {
            return MapIntensity(priority, diffuseIntensity, SmallMultiplier);
        }

        public static double ComputeScaleMillion(Priority priority, double diffuseIntensity)
        {
            return MapIntensity(priority, diffuseIntensity, MillionMultiplier);
        }

        private static double MapIntensity(Priority priority, double diffuseIntensity, double multiplier)
        {
            if (!IsMetric(priority))
            {
                // Any priority other than Zero ignores the intensity and gets this fixed value.
                return DefaultScale;
            }

            // Only the top is capped: with base 100000, intensity 1 gives about 316.2, intensity 5
            // is cut to 2 and gives 100000, and 0 gives 1.
            var multiplierPower = Math.Min(diffuseIntensity, 2);
            return Pow100(multiplier, multiplierPower, Exponent);
        }

        public static bool IsMetric(Priority priority)
        {
            return priority == Priority.Zero;
        }

        private static double Pow100(double multiplier, double multiplierPower, double exponent)
        {
            return Math.Pow(multiplier, multiplierPower / exponent);
        }

        public static double LogScale(double illuminanceInLux)
        {
            return Log100(SmallMultiplier, illuminanceInLux, Exponent);
        }

        private static double Log100(double multiplier, double multiplierPower, double base_)
        {
            // This equals 2 times the base-100000 log of the lux, so 316.2 lux gives 1. Nothing
            // clamps here, so 0 gives negative infinity and negative input gives NaN.
            return Math.Log(multiplierPower, multiplier) * base_;
        }
    }
}
