/*
 * Approximates the colour of a light of a given temperature as red, green and blue values between
 * 0 and 1. It also weights such a colour into a single brightness value.
 */
using GlmSharp;
using System;

namespace Eltador.Revit.Plugin.Materials.Colors
{
    public class ColorUtils
    {
        public static dvec3 GetRgbFromTemperature(double tempInKelvin)
        {
            // Temperatures are clamped to 1000–40000 K and divided by 100. Example: 6500 K gives
            // 65, so red is 255, green about 254.1 and blue about 250.0, which is roughly (1.0,
            // 0.997, 0.981) after scaling.
            tempInKelvin = Math.Min(Math.Max(tempInKelvin, 1000), 40000);
            tempInKelvin /= 100;

            /* Red */
            double red;
            if (tempInKelvin <= 66)
            {
                red = 255;
            }
            else
            {
                red = 329.698727446 * Math.Pow(tempInKelvin - 60, -0.1332047592);
            }

            /* Green */
            double green;
            if (tempInKelvin <= 66)
            {
                green = 99.4708025861 * Math.Log(tempInKelvin) - 161.1195681661;
            }
            else
            {
                green = 288.1221695283 * Math.Pow(tempInKelvin - 60, -0.0755148492);
            }

            /* Blue */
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

            return dvec3.Clamp(new dvec3(red, green, blue) / 255.0, 0.0, 1.0);
        }

        /// <summary>
        /// The weights sum to 1, so white (1, 1, 1) gives 1.
        /// </summary>
        public static double ToLuma(dvec3 color) => color.r * 0.2126 + color.g * 0.7152 + color.b * 0.0722;
    }
}
