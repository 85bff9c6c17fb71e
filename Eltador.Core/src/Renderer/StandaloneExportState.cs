/*
 * Capture state for standalone export, passing CaptureStates.ExportStandalone to the shared base
 * and adding an IsWebExport flag that notifies only when its value changes.
 */
namespace Eltador.Renderer
{
    public class StandaloneExportState : BaseCaptureState
    {
        private bool _isWebExport = false;
        
        public StandaloneExportState(IApiCaptureState apiCaptureState) : base(apiCaptureState, CaptureStates.ExportStandalone)
        {
        }        
        
        public bool IsWebExport
        {
            get => _isWebExport;
            set => SetProperty(ref _isWebExport, value);
        }
    }
}
