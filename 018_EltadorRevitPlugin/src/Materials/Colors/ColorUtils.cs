/*
 * Provides a piecewise curve fit that maps a color temperature to a normalized RGB vector, and a
 * weighted luma of such a vector.
 */
using System;
using GlmSharp;

namespace Eltador.Revit.Plugin.Materials.Colors;

public class ColorUtils
{
    public static dvec3 GetRgbFromTemperature(double tempInKelvin)
    {
        // Kelvin is clamped to 1000–40000 and then scaled by 1/100; for example, 6500 K gives 65,
        // so red is 255, green about 254.1 and blue about 250.0, roughly (1.0, 0.997, 0.981) after
        // dividing by 255.
        tempInKelvin = Math.Min(Math.Max(tempInKelvin, 1000.0), 40000.0);
        tempInKelvin /= 100.0;

        var a = tempInKelvin <= 66.0
                    ? 255.0
                    : 329.698727446 * Math.Pow(tempInKelvin - 60.0, -0.1332047592);

        var b = tempInKelvin <= 66.0
                    ? 99.4708025861 * Math.Log(tempInKelvin) - 161.1195681661
                    : 288.1221695283 * Math.Pow(tempInKelvin - 60.0, -0.0755148492);

        var c = tempInKelvin >= 66.0
                    ? 255.0
                    : tempInKelvin <= 19.0
                        ? 0.0
                        : 138.5177312231 * Math.Log(tempInKelvin - 10.0) - 305.0447927307;

        return dvec3.Clamp(new dvec3(a, b, c) / 255.0, 0.0, 1.0);
    }

    public static double ToLuma(dvec3 color)
    {
        // Rec. 709 weights that sum to 1, so white (1,1,1) yields a luma of 1.
        return color.r * 0.2126 + color.g * 0.7152 + color.b * 0.0722;
    }
}
