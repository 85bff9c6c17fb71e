/*
 * Converts a colour temperature in kelvin into a normalised RGB colour, and computes the weighted
 * luminance of an RGB colour.
 */
using System;
using GlmSharp;

namespace MaterialConversion
{
    public class ColorTemperature
    {
        public static vec3 FromKelvin(float kelvin)
        {
            // Clamp to 1,000 - 40,000K
            kelvin = Math.Min(Math.Max(kelvin, 1000f), 40000f);
            // The curve fits below work in hundreds of kelvin. For example, 6500K becomes 65,
            // which is below 66, so red is 255 and blue is 138.52*ln(55)-305.04 ≈ 250.
            kelvin /= 100;

            // Calculate each red | Green | Blue channel
            float redChannel = kelvin <= 66.0f ? 255f : 329.698727446f * (float) Math.Pow(kelvin - 60.0f, -0.1332047592f);
            float greenChannel = kelvin <= 66.0f ? 99.4708025861f * (float) Math.Log(kelvin) - 161.1195681661f : 288.1221695283f * (float) Math.Pow(kelvin - 60.0f, -0.0755148492f);
            float blueChannel = kelvin >= 66.0f ? 255f : kelvin <= 19.0f ? 0f : 138.5177312231f * (float) Math.Log(kelvin - 10f) - 305.0447927307f;

            return vec3.Clamp(new vec3(redChannel, greenChannel, blueChannel) / 255f, 0f, 1f);
        }

        public static float Luminance(vec3 color)
        {
            // The weights sum to 1, so white (1,1,1) has luminance 1.
            return (float) (color.r * 0.2126 + color.g * 0.7152 + color.b * 0.0722);
        }
    }
}
