/*
 * Alpha transparency variant adding no members; it inherits tint, opacity and refractive index.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public sealed class FrostedGlassTransparencySettings : AlphaTransparencySettings {}
}
