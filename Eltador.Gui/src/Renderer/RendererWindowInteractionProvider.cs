using Eltador.Gui.WindowManagement;
using Eltador.Renderer;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// The interaction provider of the renderer window: its dialogs are owned by the renderer host window.
    /// </summary>
    public class RendererWindowInteractionProvider : WindowInteractionProvider, IRendererWindowInteractionProvider
    {
        private readonly RendererWindowHostWindowRecord _windowRecord;

        public RendererWindowInteractionProvider(IInteractionService interactionService, RendererWindowHostWindowRecord windowRecord)
            : base(interactionService, windowRecord)
        {
            _windowRecord = windowRecord;
        }

        /// <summary>
        /// True once the host window is shown (loaded) and until it is gone.
        /// </summary>
        public bool IsRendererWindowInitialized
        {
            get
            {
                var window = _windowRecord.Window;
                return window != null && window.Dispatcher.Invoke(() => window.IsLoaded);
            }
        }

        /// <summary>
        /// True while the host window is the active window of the desktop.
        /// </summary>
        public bool CheckRendererHasUserFocus()
        {
            var window = _windowRecord.Window;
            return window != null && window.Dispatcher.Invoke(() => window.IsActive);
        }
    }
}
