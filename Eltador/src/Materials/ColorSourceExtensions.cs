using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Materials;

public static class ColorSourceExtensions
{
    public static dvec3 ToExplicitOrDefault(this ColorSource colorSource, dvec3 defaultColor)
    {
        // Relies on a conversion from ExplicitColor to dvec3; any other ColorSource, or null,
        // yields defaultColor.
        return colorSource as ExplicitColor ?? defaultColor;
    }

    /// <summary>
    /// Throws InvalidCastException unless colorSource is an ExplicitColor.
    /// </summary>
    public static dvec3 ToExplicit(this ColorSource colorSource)
    {
        // Explicit cast should already work, no need to handle more cases here!
        return ((ExplicitColor) colorSource).Color;
    }
}
