/*
 * Holds an 8-bit RGB color and converts it to and from a GlmSharp double vector with channels in
 * the 0 to 1 range.
 */
using GlmSharp;
using SystemColorUnitConverter = Eltador.UnitConversion.ColorUnitConverter;

namespace Eltador.Sketchup.Plugin.Export
{
    public readonly struct SerializedColor
    {
        public SerializedColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        /// <summary>
        /// Each byte is divided by 255, so 0 maps to 0.0, 255 to 1.0 and 51 to 0.2.
        /// </summary>
        public dvec3 ToDvec3()
        {
            return new dvec3(R / 255.0, G / 255.0, B / 255.0);
        }

        /// <summary>
        /// Each channel is handed separately to the shared color unit converter to get its byte.
        /// </summary>
        public static SerializedColor FromDvec3(dvec3 color)
        {
            byte r = SystemColorUnitConverter.LinearDoubleToRgbByte(color.r);
            byte g = SystemColorUnitConverter.LinearDoubleToRgbByte(color.g);
            byte b = SystemColorUnitConverter.LinearDoubleToRgbByte(color.b);
            return new SerializedColor(r, g, b);
        }
    }
}
