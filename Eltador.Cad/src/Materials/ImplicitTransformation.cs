/*
 * Transformation type that carries no matrix, unlike ExplicitTransformation.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public sealed class ImplicitTransformation : Transformation
    {
    }
}
