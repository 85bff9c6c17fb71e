/*
 * Names the kinds of bump map, with UNDEFINED as the zero default.
 */
namespace Eltador.RendererApi
{
    public enum BumpMapKind
    {
        UNDEFINED = 0,
        BUMP,
        NORMAL,
        DISPLACEMENT
    }
}
