/*
 * Transformation holding an explicit dmat3 matrix, with implicit conversions to and from dmat3.
 */
namespace Eltador.Cad.Materials
{
    public sealed class ExplicitTransformation : Transformation
    {
        public required GlmSharp.dmat3 Transformation { get; init; }
        /// <summary>
        /// The implicit conversion sets only the matrix, so WorldCoordinateSystemType keeps its
        /// enum default unless it is set in an initializer.
        /// </summary>
        public WorldCoordinateSystemType WorldCoordinateSystemType { get; init; }

        public static implicit operator ExplicitTransformation(GlmSharp.dmat3 transformation) =>
            new ExplicitTransformation { Transformation = transformation };
        
        public static implicit operator GlmSharp.dmat3(ExplicitTransformation transformation) =>
            transformation.Transformation;
    }
}
