using System;
using GlmSharp;

namespace App
{
    public class ColorTemperature
    {
        /// <summary>
        /// Converts a color temperature in Kelvin to a RGB value.
        /// </summary>
        /// <remarks>
        /// This function assumes a certain primary display type, and is in general a
        /// really inaccurate model in that regard.
        /// </remarks>
        /// <param name="kelvin">The color temperature in Kelvin.</param>
        /// <returns>The RGB value, from 0 to 1 in each component.</returns>
        public static vec3 KelvinToRgb(float kelvin)
        {
            // The input is clamped to 1000..40000 K and then divided by 100, so every branch below
            // works in hundreds of Kelvin. For example, 6500 K becomes 65.
            kelvin = Math.Min(Math.Max(kelvin, 1000.0f), 40000.0f) / 100.0f;

            float r;
            if (kelvin <= 66)
            {
                r = 255;
            }
            else
            {
                // At or below 66 (6600 K) red saturates at 255. Above it, red falls off as a power
                // of (t - 60).
                r = 329.698727446f * (float)Math.Pow(kelvin - 60, -0.1332047592f);
            }

            float g;
            if (kelvin <= 66)
            {
                // The green value is on a 0..255 scale. At t = 10 it comes out negative and is
                // clamped to 0 by the final Clamp.
                g = (float)Math.Log(kelvin) * 99.4708025861f - 161.1195681661f;
            }
            else
            {
                g = 288.1221695283f * (float)Math.Pow(kelvin - 60, -0.0755148493f);
            }

            float b;
            if (kelvin >= 66)
            {
                b = 255;
            }
            else if (kelvin <= 19)
            {
                b = 0;
            }
            else
            {
                b = (float)Math.Log(kelvin - 10) * 138.5177312231f - 305.0447927307f;
            }

            // The channels are computed on a 0..255 scale. Dividing by 255 and clamping puts each
            // component in 0..1.
            return vec3.Clamp(new vec3(r, g, b) / 255.0f, 0.0f, 1.0f);
        }

        /// <summary>
        /// Returns the luminance of a color, which is really a greyscale representation.
        /// The human eye is more keen to certain colors, and less to other colors.
        /// This is a popular idea for calculating the luminance.
        /// </summary>
        public static float GetLuminance(vec3 color)
        {
            // The weights sum to 1, so an input in 0..1 gives a luminance in 0..1. Green counts
            // most.
            return (float)(0.2126 * color.r + 0.7152 * color.g + 0.0722 * color.b);
        }
    }
}
