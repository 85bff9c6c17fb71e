/*
 * A texture coordinate pair, U and V, held as doubles.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct UvCoordinateParams
{
    public double U;
    public double V;
}
