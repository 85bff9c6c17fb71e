/*
 * Lists grass geometry types; BLADES is the only member, value 0.
 */
namespace Eltador.RendererApi
{
    public enum GrassGeometryType
    {
        BLADES
    }
}
