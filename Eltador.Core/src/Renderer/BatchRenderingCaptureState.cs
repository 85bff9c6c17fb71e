/*
 * Capture state bound to the batch rendering mode.
 */
namespace Eltador.Renderer;

public class BatchRenderingCaptureState : BaseCaptureState
{
	public BatchRenderingCaptureState(IApiCaptureState apiCaptureState)
		: base(apiCaptureState, CaptureStates.BatchRendering)
	{
	}
}
