namespace Eltador.UnitConversion;

/// <summary>
/// The length conversions of <see cref="LengthUnitConverter"/> in the extension form that the light tools
/// call (SketchUp lengths are inches, custom object data is in meters).
/// </summary>
public static class LengthUnitConverterExtensions
{
    public static double MeterToInch(this double meters) => LengthUnitConverter.MeterToInch(meters);

    public static double InchToMeter(this double inches) => LengthUnitConverter.InchToMeter(inches);
}
