using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Shows the loading window (one at a time) and closes it once the renderer is up.
    /// </summary>
    public class LoadingWindowFactory : WindowFactoryBase<LoadingWindow>
    {
        public void Show()
        {
            CreateAndShow(w => w.AlignToOwner());
        }
    }
}
