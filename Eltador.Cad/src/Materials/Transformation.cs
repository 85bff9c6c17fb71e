/*
 * Base for texture transformations; a dmat3 converts implicitly into an ExplicitTransformation
 * with the default coordinate system type.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public abstract class Transformation
    {
        internal Transformation() {}
        
        public static implicit operator Transformation(GlmSharp.dmat3 transformation) =>
            new ExplicitTransformation { Transformation = transformation };
    }
}
