namespace Eltador.UnitConversion;

/// <summary>
/// Converts lengths between the imperial units CAD hosts work in and the meters the renderer uses.
/// </summary>
public static class LengthUnitConverter
{
    private const double MetersPerInch = 0.0254;
    private const double MetersPerFoot = 0.3048;

    public static double InchToMeter(double inches) => inches * MetersPerInch;

    public static double MeterToInch(double meters) => meters / MetersPerInch;

    public static double FootToMeter(double feet) => feet * MetersPerFoot;

    public static double MeterToFoot(double meters) => meters / MetersPerFoot;
}
