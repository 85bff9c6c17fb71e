/*
 * Colour helpers for export: an approximation that maps a colour temperature to a linear RGB
 * triple in the range 0..1, and a weighted luminance of an RGB value.
 */
using System;
using GlmSharp;

namespace Eltador.Revit.Plugin.Export
{
    /// <summary>
    /// Conversion between color spaces.
    /// </summary>
    public class ColorUtils
    {
        /// <summary>
        /// Converts a temperature to a corresponding RGB color.
        /// </summary>
        /// <param name="tempInKelvin">Temperature in Kelvin.</param>
        /// <returns>The computed linear RGB color corresponding to the given temperature.</returns>
        public static dvec3 GetRgbFromTemperature(double tempInKelvin)
        {
            // The input is clamped to 1000..40000 K and divided by 100, so the branch thresholds
            // 19 and 66 mean 1900 K and 6600 K. For example, 6500 K becomes 65: red is 255, green
            // is 99.47*ln 65 - 161.12 ≈ 254.1, and blue is 138.52*ln 55 - 305.04 ≈ 250.0, giving
            // about (1, 0.996, 0.981).
            tempInKelvin = Math.Min(Math.Max(tempInKelvin, 1000.0), 40000.0);
            tempInKelvin /= 100.0;

            double red;
            if (tempInKelvin <= 66)
            {
                red = 255;
            }
            else
            {
                red = 329.698727446 * Math.Pow(tempInKelvin - 60, -0.1332047592);
            }

            double green;
            if (tempInKelvin <= 66)
            {
                green = 99.4708025861 * Math.Log(tempInKelvin) - 161.1195681661;
            }
            else
            {
                green = 288.1221695283 * Math.Pow(tempInKelvin - 60, -0.0755148492);
            }

            double blue;
            if (tempInKelvin >= 66)
            {
                blue = 255;
            }
            else if (tempInKelvin <= 19)
            {
                blue = 0;
            }
            else
            {
                blue = 138.5177312231 * Math.Log(tempInKelvin - 10) - 305.0447927307;
            }

            // The channels are computed on a 0..255 scale; dividing by 255 and clamping brings
            // each into 0..1 and cuts off any value the formulas push outside that range.
            return dvec3.Clamp(new dvec3(red, green, blue) / 255.0, 0.0, 1.0);
        }

        /// <summary>
        /// The weights sum to 1, so white (1,1,1) has a luma of 1, and green dominates the result.
        /// </summary>
        public static double ToLuma(dvec3 color)
        {
            return color.r * 0.2126 + color.g * 0.7152 + color.b * 0.0722;
        }
    }
}
