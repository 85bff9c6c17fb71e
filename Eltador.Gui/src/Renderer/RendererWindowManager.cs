namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Brings the renderer window to the front or closes it (closing it stops the renderer), from any thread.
    /// </summary>
    public class RendererWindowManager
    {
        private readonly RendererWindowHostWindowRecord _windowRecord;
        private readonly RendererWindowHostFactory _rendererWindowHostFactory;

        public RendererWindowManager(RendererWindowHostWindowRecord windowRecord, RendererWindowHostFactory rendererWindowHostFactory)
        {
            _windowRecord = windowRecord;
            _rendererWindowHostFactory = rendererWindowHostFactory;
        }

        public bool IsRendererWindowOpen => _windowRecord.Window != null;

        /// <summary>
        /// Restores the renderer window when minimized and activates it; false while there is none.
        /// </summary>
        public bool ActivateRendererWindow()
        {
            return _windowRecord.GetAndActivateWindow() != null;
        }

        public void CloseRendererWindow()
        {
            _rendererWindowHostFactory.Close();
        }
    }
}
