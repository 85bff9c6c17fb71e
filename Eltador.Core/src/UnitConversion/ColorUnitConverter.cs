using System;

namespace Eltador.UnitConversion;

/// <summary>
/// Converts color channels between sRGB (0-255, as CAD hosts and color pickers hold them) and the
/// linear 0-1 values the renderer uses, with the sRGB transfer function.
/// </summary>
public static class ColorUnitConverter
{
    /// <summary>
    /// An sRGB channel of 0-255 to a linear value of 0-1; e.g. 255 gives 1 and 128 about 0.216.
    /// </summary>
    public static float RgbSingleToLinearSingle(this float rgb)
    {
        double c = Math.Clamp(rgb / 255.0, 0.0, 1.0);
        return (float)(c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4));
    }

    /// <summary>
    /// A linear value of 0-1 to an sRGB channel of 0-255, rounded; values outside 0-1 are clamped.
    /// </summary>
    public static byte LinearDoubleToRgbByte(this double linear)
    {
        double c = Math.Clamp(linear, 0.0, 1.0);
        double srgb = c <= 0.0031308 ? c * 12.92 : 1.055 * Math.Pow(c, 1.0 / 2.4) - 0.055;
        return (byte)Math.Round(srgb * 255.0);
    }
}
