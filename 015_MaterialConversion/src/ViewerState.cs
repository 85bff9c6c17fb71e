/*
 * Holds the viewer's flags as a plain mutable record: running, paused, live updates, capturing,
 * BIM mode and camera sync, plus the rendered document and the live viewport. StateContainer
 * copies it with Clone, lets callers edit the copy, and compares these same eight properties to
 * decide whether to publish a change.
 */
namespace MaterialConversion
{
    public class ViewerState
    {
        /// <summary>
        /// Backs LiveViewport; the field and property names differ, as do _isPaused and
        /// IsLiveUpdatesPaused.
        /// </summary>
        private Viewport _renderedViewport;
        private DocumentHandle _renderedDocument;
        private bool _isRunning;
        private bool _isPaused;
        private bool _isLiveUpdateEnabled;
        private bool _isCapturing;

        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
            }
        }

        public bool IsLiveUpdatesPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                _isPaused = value;
            }
        }

        public bool IsLiveUpdatesEnabled
        {
            get
            {
                return _isLiveUpdateEnabled;
            }
            set
            {
                _isLiveUpdateEnabled = value;
            }
        }

        public bool IsCapturing
        {
            get
            {
                return _isCapturing;
            }
            set
            {
                _isCapturing = value;
            }
        }

        private bool _isBimModeActive;
        public bool IsBimModeActive
        {
            get
            {
                return _isBimModeActive;
            }
            set
            {
                _isBimModeActive = value;
            }
        }

        private bool _isCameraSyncEnabled;
        public bool IsCameraSyncEnabled
        {
            get
            {
                return _isCameraSyncEnabled;
            }
            set
            {
                _isCameraSyncEnabled = value;
            }
        }

        /// <summary>
        /// StateContainer compares this with object.Equals, so equality follows DocumentHandle's
        /// own Equals.
        /// </summary>
        public DocumentHandle RenderedDocument
        {
            get
            {
                return _renderedDocument;
            }
            set
            {
                _renderedDocument = value;
            }
        }

        public Viewport LiveViewport
        {
            get
            {
                return _renderedViewport;
            }
            set
            {
                _renderedViewport = value;
            }
        }

        public ViewerState Clone()
        {
            // MemberwiseClone copies every field as it stands, so the flags become independent; if
            // DocumentHandle or Viewport is a reference type, the clone shares those instances
            // with the original, and changing them through the copy also changes the source.
            return (ViewerState)this.MemberwiseClone();
        }
    }
}
