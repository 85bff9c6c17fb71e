/*
 * Converts colors between their dvec3 form and "#RRGGBB" hex text, both for the TypeConverter
 * machinery and through static helpers used by ArchicadExplicitColor. ConvertFrom accepts only
 * strings and hands them to FromHexString, which parses three two-digit channels into bytes and
 * builds the color through FromBytes and ColorUnitConverter.RgbSingleToLinearSingle. ConvertTo
 * goes the other way via color.ToString, which calls ToToHexString to turn each channel back into
 * a byte. Alpha is never kept: a nine-character "#AARRGGBB" string skips its first two hex digits.
 */
using System.ComponentModel;
using System.Globalization;
using Eltador.Archicad.ArchicadApi;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Materials.Colors;

public class ArchicadExplicitColorConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string);

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType) => destinationType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
    {
        // A null or non-string value throws here, but a string that fails to parse makes this
        // method return null instead of throwing.
        if (value == null || !CanConvertFrom(context, value.GetType()))
            throw GetConvertFromException(value);

        return value switch
        {
            string str => FromHexString(str),
            _ => throw GetConvertFromException(value)
        };
    }

    public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        if (value is ArchicadExplicitColor color)
        {
            // The destination null check only runs for an ArchicadExplicitColor value; any other
            // value goes straight to GetConvertToException.
            if (destinationType == null)
                throw new ArgumentNullException(nameof(destinationType));

            if (destinationType == typeof(string))
                return color.ToString();
        }

        throw GetConvertToException(value, destinationType);
    }

    /// <summary>
    /// "#FF8000" has length 7, so parsing starts at offset 1 and reads FF, 80, 00 as 255, 128, 0;
    /// "#80FF8000" has length 9, so it starts at offset 3 and drops the alpha "80". A null string,
    /// a bad hex digit or any other length yields null.
    /// </summary>
    public static ArchicadExplicitColor? FromHexString(string value)
    {
            // Pattern: #AARRGGBB
            // Pattern: #RRGGBB

        // Just make everything not crash if a bad value comes in!
        try
        {
            return
                value.Length switch
                {
                    7 when value[0] == '#' => ParseRgbHexString(value, 1),
                    9 when value[0] == '#' => ParseRgbHexString(value, 3),

                    _ => null
                };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The output is always seven characters with uppercase digits, so lowercase input does not
    /// round-trip.
    /// </summary>
    public static string? ToToHexString(ArchicadExplicitColor color)
    {
        var (r, g, b) = ToBytes(color.Color);
        return $"#{r:X2}{g:X2}{b:X2}";
    }

    public static ArchicadExplicitColor FromBytes(byte r, byte g, byte b) =>
        new dvec3(
            ColorUnitConverter.RgbSingleToLinearSingle(r),
            ColorUnitConverter.RgbSingleToLinearSingle(g),
            ColorUnitConverter.RgbSingleToLinearSingle(b));

    private static (byte r, byte g, byte b) ToBytes(dvec3 color) =>
        (
            ColorUnitConverter.LinearDoubleToRgbByte(color.r),
            ColorUnitConverter.LinearDoubleToRgbByte(color.g),
            ColorUnitConverter.LinearDoubleToRgbByte(color.b)
        );

    /// <summary>
    /// Channels are read at offset, offset + 2 and offset + 4, in red, green, blue order.
    /// </summary>
    private static ArchicadExplicitColor ParseRgbHexString(string value, short offset) =>
        ArchicadExplicitColor.FromRgb(ParseHexByte(value, offset), ParseHexByte(value, 2 + offset), ParseHexByte(value, 4 + offset));

    private static byte ParseHexByte(string str, int offset) => byte.Parse(str.Substring(offset, 2), NumberStyles.HexNumber);
}
