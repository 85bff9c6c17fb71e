namespace Eltador.Archicad.ArchicadApi.Materials.Colors;

public static class ArchicadApiColorUtils
{
    /// <summary>
    /// The host treats a black emission colour as no emission; any lit channel emits.
    /// </summary>
    public static bool ColorQualifiesForEmission(double red, double green, double blue) => red > 0 || green > 0 || blue > 0;
}
