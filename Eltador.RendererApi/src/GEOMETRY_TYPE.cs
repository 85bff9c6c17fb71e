namespace Eltador.RendererApi
{
    /// <summary>
    /// Geometry of the grass blades in <see cref="GrassParams"/>.
    /// </summary>
    public enum GEOMETRY_TYPE : int
    {
        CLUMP = 0
    }
}
