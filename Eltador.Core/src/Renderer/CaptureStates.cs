/*
 * Eight capture states; NotCapturing = 0 is first, so a default value means not capturing.
 */
namespace Eltador.Renderer
{
    public enum CaptureStates
    {
        NotCapturing,
        CaptureScreenshot,
        BatchRendering,
        CaptureVideo,
        PreviewVideo,
        CapturePanorama,
        ExportStandalone,
        ExportVrayScene,
    }
}
