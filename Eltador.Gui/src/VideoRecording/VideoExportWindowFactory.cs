/*
 * Each ShowDialog call creates a new video export window and blocks until it closes.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.VideoRecording
{
    public class VideoExportWindowFactory : WindowFactoryBase<VideoExportWindow>
    {
        public void ShowDialog()
        {
            var window = new VideoExportWindow();
            window.ShowDialog();
        }
    }
}
