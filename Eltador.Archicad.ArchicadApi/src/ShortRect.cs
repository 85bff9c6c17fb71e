/*
 * A rectangle made of four short edges, ordered Top, Left, Bottom, Right.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct ShortRect
{
    public short Top;
    public short Left;
    public short Bottom;
    public short Right;
}
