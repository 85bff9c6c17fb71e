using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
using SollavexCamera = Eltador.Sollavex.Plugin.Models.SollavexCamera;
using ViewData = Eltador.Sollavex.Plugin.Models.ViewData;

namespace Eltador.Sollavex.Plugin.Camera
{
    /// <summary>
    /// Translates cameras and view locations from Sollavex to Eltador and vice versa.
    /// </summary>
    public interface ISollavexCameraParser
    {
        /// <summary>
        /// Parses the cameras.
        /// </summary>
        /// <param name="camera">The camera.</param>
        Cad.Views.Camera ParseCamera(SollavexCamera camera);

        /// <summary>
        /// Parses the view data.
        /// </summary>
        /// <param name="viewData">Data of the view.</param>
        /// <returns>Specified view as Cad.Views.Camera</returns>
        Cad.Views.Camera ParseViewData(ViewData viewData);

        /// <summary>
        /// Creates the view data for a camera.
        /// </summary>
        /// <param name="camera">The camera.</param>
        /// <param name="perspectiveDistance">The perspective distance.</param>
        ViewData CreateViewData(Cad.Views.Camera camera, double perspectiveDistance);
    }
}
