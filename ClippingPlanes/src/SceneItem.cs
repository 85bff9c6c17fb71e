/*
 * Builds a scene entry for a named project, always marking it as rendered and storing the caller's
 * favorite flag, camera and sun position.
 */
namespace ClippingPlanes
{
    public class SceneItem : SceneItemBase
    {
        public SceneItem(string name, string projectName, bool isFavorite, Viewports.CameraParams camera, SunPositionData sunPosition)
        {
            Name = name;
            base.ProjectName = projectName;
            base.ProjectState = ProjectStatus.Rendered;
            base.IsFavorite = isFavorite;
            base.Camera = camera;
            base.SunPosition = sunPosition;
        }
    }
}
