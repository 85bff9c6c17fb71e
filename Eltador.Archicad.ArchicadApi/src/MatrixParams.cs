/*
 * A 3×3 matrix held as three VectorParams rows, Row0 to Row2.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct MatrixParams
{
    public VectorParams Row0;
    public VectorParams Row1;
    public VectorParams Row2;
}
