/*
 * Turns live updates back on in the view settings whenever the render service raises its stopped
 * event.
 */
namespace LightEditing
{
    public class LiveUpdateEnabler
    {
        public LiveUpdateEnabler(IViewSettings viewSettings, RenderService renderService)
        {
            renderService.EltadorStopped += (sender, e) =>
            {
                viewSettings.LiveUpdatesEnabled = true;
            };
        }
    }
}
