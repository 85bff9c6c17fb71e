using System.ComponentModel;
using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Materials.Colors;

/// <summary>
/// The type converter lets the colour be read and written as a hex string.
/// </summary>
[TypeConverter(typeof(ArchicadExplicitColorConverter))]
public class ArchicadExplicitColor : ExplicitColor
{
    /// <summary>
    /// Black, stored through the same byte conversion as parsed colours.
    /// </summary>
    public static readonly ArchicadExplicitColor Fallback = FromRgb(0, 0, 0);

    /// <summary>
    /// Yields null for malformed strings rather than throwing.
    /// </summary>
    public static implicit operator ArchicadExplicitColor(string hexString) => FromHexString(hexString);

    // NOTE: Those implicit conversions are here for backwards compatibility.
    //       They are used in places where have not yet do the color space conversion
    //       explicitly.
    public static implicit operator ArchicadExplicitColor(dvec3 color) => new() { Color = color };
    public static implicit operator dvec3(ArchicadExplicitColor color) => color.Color;

    public static ArchicadExplicitColor? FromHexString(string value) =>
        ArchicadExplicitColorConverter.FromHexString(value);

    public static ArchicadExplicitColor FromRgb(byte r, byte g, byte b) =>
        ArchicadExplicitColorConverter.FromBytes(r, g, b);

    /// <summary>
    /// Writes #RRGGBB only, so any alpha read from input is lost on output.
    /// </summary>
    public override string ToString() => ArchicadExplicitColorConverter.ToToHexString(this)!;
}
