namespace Eltador.RendererApi
{
    /// <summary>
    /// Head mounted display reported by the renderer when its usage changes.
    /// </summary>
    public enum HmdType : int
    {
        NONE = 0
    }
}
