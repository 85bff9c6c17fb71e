/*
 * Converts colours between double-precision vectors and WPF `Color`, and scales `Color`
 * brightness. Vector conversions go through single precision and replace alpha with its absolute
 * value before the channels become bytes.
 */
namespace MaterialConversion
{
    using System;
    using System.Windows.Media;
    using GlmSharp;

    public static class ColorMath
    {
        /// <summary>
        /// Alpha is kept and RGB is multiplied, with the fraction truncated by the byte cast: R 200
        /// × 0.5 gives 100.
        /// </summary>
        public static Color ScaleColor(Color pColor, double pBrightness)
            => Color.FromArgb(pColor.A, (byte)(pColor.R * pBrightness), (byte)(pColor.G * pBrightness), (byte)(pColor.B * pBrightness));

        public static vec4 ToSinglePrecision(dvec4 pColor)
        {
            return NormalizeAlpha(MeshConversion.ToVec4(pColor));
        }

        public static Color ToMediaColor(dvec4 pColor)
        {
            vec4 value = ToSinglePrecision(pColor);
            // `Color.FromArgb` takes alpha first, so the channels are passed in the order a, r, g,
            // b.
            return Color.FromArgb(ByteConverter.ToByte(value.a), ByteConverter.ToByte(value.r), ByteConverter.ToByte(value.g), ByteConverter.ToByte(value.b));
        }

        internal static vec4 NormalizeAlpha(vec4 pColor)
        {
            // A negative alpha such as -0.5 becomes 0.5; RGB is left as is.
            return new vec4(pColor.r, pColor.g, pColor.b, Math.Abs(pColor.a));
        }
    }
}
