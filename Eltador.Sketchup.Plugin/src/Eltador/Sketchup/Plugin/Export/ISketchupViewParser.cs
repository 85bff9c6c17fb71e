using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Parses a Sketchup api camera to a view camera.
/// </summary>
public interface ISketchupViewParser
{
    /// <summary>
    /// Interface.ParseCamera
    /// </summary>
    Camera ParseCamera(
        ICamera camera,
        IView view);
}
