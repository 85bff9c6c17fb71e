/*
 * Color source holding one fixed dvec3 color; implicit conversions both ways let a dvec3 stand in
 * for an ExplicitColor.
 */
namespace Eltador.Cad.Materials
{
    public sealed class ExplicitColor : ColorSource
    {
        public required GlmSharp.dvec3 Color { get; init; }
        
        public static implicit operator ExplicitColor(GlmSharp.dvec3 color) =>
            new ExplicitColor { Color = color };
        
        /// <summary>
        /// Converting a null ExplicitColor throws NullReferenceException.
        /// </summary>
        public static implicit operator GlmSharp.dvec3(ExplicitColor color) =>
            color.Color;
    }
}
