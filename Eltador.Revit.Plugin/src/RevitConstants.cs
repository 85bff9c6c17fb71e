namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Revit's internal length unit is the foot; these convert between it and the meters the renderer uses.
    /// </summary>
    public static class RevitConstants
    {
        public const double FeetToMeter = 0.3048;

        public const double MeterToFeet = 1 / FeetToMeter;
    }
}
