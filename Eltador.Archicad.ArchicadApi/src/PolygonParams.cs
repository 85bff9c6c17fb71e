/*
 * A polygon given by its first and last edge indices, a normal index and a short material id.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct PolygonParams
{
    public int FirstEdge;
    public int LastEdge;
    public int NormalIndex;
    public short MaterialId;
}
