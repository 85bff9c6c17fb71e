/*
 * The unit in which texture transformations are given, as ICadMaterials reports it.
 */
namespace Eltador.Cad.Materials;

public enum TextureTransformationUnit
{
    Meter,
    Factor
}
