/*
 * Capture state for panorama captures, adding a bindable stereo flag to the shared capture-state
 * behaviour.
 */
namespace Eltador.Renderer
{
    public class PanoramaCaptureState : BaseCaptureState
    {
        #region Fields
        private bool _isStereo;
        #endregion
        #region Properties
        public bool IsStereo
        {
            get => _isStereo;
            set => SetProperty(ref _isStereo, value);
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Binds the base state to the CapturePanorama capture kind.
        /// </summary>
        public PanoramaCaptureState(IApiCaptureState apiCaptureState)
            : base(apiCaptureState, CaptureStates.CapturePanorama)
        {
        }
        #endregion
    }
}
