/*
 * Pushes the model's active section plane to the scene updater on every model property change and
 * whenever rendering starts, so a newly started render gets the current plane.
 */
namespace LightEditing
{
    public class SectionPlaneSync
    {
        public SectionPlaneSync(
            ISectionPlaneModel model, 
            ISceneUpdater renderer,
            RenderService renderService)
        {
            model.PropertyChanged += (sender, e) =>
            {
                PushActiveSectionPlane();
            };
            renderService.EltadorStarted += (sender, e) =>
            {
                PushActiveSectionPlane();
            };
            void PushActiveSectionPlane()
            {
                renderer.SetActiveSectionPlane(model.ActiveSectionPlane);
            }
        }
    }
}
