using Eltador.Cad.Materials;
using GlmSharp;
using System.Windows.Media;

namespace Eltador.Materials
{
    /// <summary>
    /// Conversions between the editor's colours and the material colours, which hold linear
    /// (scRGB) components. A transparent editor colour stands for a per-object colour, as the
    /// material view models read it.
    /// </summary>
    public static class MaterialColorExtensions
    {
        public static Color ToColor(this dvec3 color) =>
            Color.FromScRgb(1.0f, (float)color.r, (float)color.g, (float)color.b);

        public static dvec3 ToDvec3(this Color color) =>
            new dvec3(color.ScR, color.ScG, color.ScB);

        /// <summary>
        /// Any source other than an explicit colour (a per-object colour) becomes transparent.
        /// </summary>
        public static Color ToColor(this ColorSource colorSource) =>
            colorSource is ExplicitColor explicitColor ? explicitColor.Color.ToColor() : Colors.Transparent;

        public static ColorSource ToColorSource(this Color color) =>
            color == Colors.Transparent ? new PerObjectColor() : new ExplicitColor { Color = color.ToDvec3() };
    }
}
