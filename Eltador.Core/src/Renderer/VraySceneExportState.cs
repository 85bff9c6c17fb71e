/*
 * Binds the base capture state to CaptureStates.ExportVrayScene and adds no members of its own.
 */
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class VraySceneExportState : BaseCaptureState
    {
        public VraySceneExportState(IApiCaptureState apiCaptureState) : base(apiCaptureState, CaptureStates.ExportVrayScene)
        {
        }
    }
}
