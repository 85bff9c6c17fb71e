/*
 * Lists grass texture types: GRASS is value 0, CARPET is 1.
 */
namespace Eltador.RendererApi
{
    public enum GrassTextureType
    {
        GRASS,
        CARPET
    }
}
