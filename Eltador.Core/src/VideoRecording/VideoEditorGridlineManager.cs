/*
 * Keeps the renderer's gridlines in sync with a user toggle and the GUI mode. Gridlines show only
 * when ShowGridlines is on and the application is in video editor mode. The setting is reapplied
 * when SetProperty reports a change of the toggle and whenever the mode enters or leaves the video
 * editor. Nothing is sent while the engine is not running.
 */
using Eltador.EltadorSettings;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.VideoRecording
{
    public class VideoEditorGridlineManager : ObservableObject
    {
        private readonly IVideoEditor _editor;
        private readonly IApplicationState _applicationState;
        private readonly IEltadorInstance _eltadorInstance;

        private bool _showGridlines;
        public bool ShowGridlines
        {
            get { return _showGridlines; }
            set
            {
                // ApplyGridlines runs only when SetProperty reports a change.
                if (SetProperty(ref _showGridlines, value))
                    ApplyGridlines();
            }
        }

        public VideoEditorGridlineManager(IVideoEditor editor, IApplicationState applicationState, IEltadorInstance eltadorInstance)
        {
            _editor = editor;
            _applicationState = applicationState;
            _eltadorInstance = eltadorInstance;

            _applicationState.GuiModeChanged += OnGuiModeChanged;
        }

        private void OnGuiModeChanged(object sender, GuiModeChangedEventArgs args)
        {
            if (args.NewMode == GuiMode.VideoEditor || args.OldMode == GuiMode.VideoEditor)
            {
                ApplyGridlines();
            }
        }

        private void ApplyGridlines()
        {
            // While the engine is stopped nothing is sent. A toggle made then takes effect only
            // after a later toggle or mode change.
            if (_eltadorInstance.IsRunning)
            {
                _editor.SetGridlineVisiblity(_showGridlines && _applicationState.GuiMode == GuiMode.VideoEditor);
            }
        }
    }
}
