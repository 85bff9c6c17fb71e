using System.Threading.Tasks;
using Eltador.Cad.Views;

namespace Eltador.Screenshot
{
    /// <summary>
    /// Pairs a CAD view with the image file it will be captured to, plus optional per-view
    /// settings.
    /// </summary>
    public class RenderView
    {
        public ICadView View { get; }
        public string TargetFilename { get; set; }

        /// <summary>
        /// If this value of this property is not null, it will be used as the settings source for this view,
        /// overriding the settings of the plugin itself.
        /// </summary>
        public EltadorSettings.SettingsData Settings { get; }

        public RenderView(ICadView view, string targetFilePattern, EltadorSettings.SettingsData settings = null)
        {
            View = view;
            // The file name is fixed here, once, from the view's name and the files on disk right
            // now. The view must not be null.
            TargetFilename = RenderImageFileHelper.GetFileName(view.Name, targetFilePattern);
            Settings = settings;
        }

        public async Task<ViewData> ExtractViewDataAsync()
        {
            // Camera and sun data are read one after the other from the same view.
            var cameraParams = await View.GetCameraAsync();
            var sunAndLocationParams = await View.GetSunPositionAsync();

            // Settings is passed through as is, so a null still means the plugin's own settings
            // apply.
            return new ViewData {Settings = Settings, Camera = cameraParams, SunAndLocation = sunAndLocationParams};
        }
    }
}
