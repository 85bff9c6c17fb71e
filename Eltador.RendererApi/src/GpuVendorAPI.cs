namespace Eltador.RendererApi
{
    /// <summary>
    /// Graphics vendor interface on which a renderer error happened (<see cref="EngineErrorState"/>).
    /// </summary>
    public enum GpuVendorAPI : int
    {
        UNKNOWN = 0
    }
}
