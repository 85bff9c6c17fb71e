/*
 * Capture state for screenshots, passing CaptureStates.CaptureScreenshot to the shared base
 * capture logic.
 */
namespace Eltador.Renderer
{
    public class ScreenshotCaptureState : BaseCaptureState
    {
        public ScreenshotCaptureState(IApiCaptureState apiCaptureState) : base(apiCaptureState, CaptureStates.CaptureScreenshot)
        {
        }
    }
}
