/*
 * Five camera-set outcomes; Queued = 0 is the enum's default value.
 */
namespace Eltador.Renderer
{
    public enum SetCameraResult
    {
        Queued,
        Complete,
        Interrupted,
        Aggregated,
        Failed
    }
}
