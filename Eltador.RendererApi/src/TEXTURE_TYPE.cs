namespace Eltador.RendererApi
{
    /// <summary>
    /// Texture of the grass blades in <see cref="GrassParams"/>.
    /// </summary>
    public enum TEXTURE_TYPE : int
    {
        BITMAP = 0
    }
}
