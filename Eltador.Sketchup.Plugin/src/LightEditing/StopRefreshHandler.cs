/*
 * Clears the unique file name generator each time the render service reports that rendering has
 * stopped.
 */
namespace LightEditing
{
    public class StopRefreshHandler
    {
        public StopRefreshHandler(UniqueFileNameGenerator refresher, RenderService renderService)
        {
            renderService.EltadorStopped += (sender, e) =>
            {
                refresher.Clear();
            };
        }
    }
}
