/*
 * Zoom as separate X and Y scale factors plus X and Y offsets, all doubles.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct ZoomData
{
    public double ScaleX;
    public double ScaleY;
    public double OffsetX;
    public double OffsetY;
}
