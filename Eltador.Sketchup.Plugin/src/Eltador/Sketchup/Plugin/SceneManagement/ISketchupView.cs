using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;


namespace Eltador.Sketchup.Plugin.SceneManagement;

/// <summary>
/// A view bound to one page, or to the current page when Page is null.
/// </summary>
public interface ISketchupView : ICadView
{
    /// <summary>
    /// Gets the referenced page.
    /// NULL indicates the current page.
    /// </summary>
    IPage Page { get; }
    /// <summary>
    /// Raises an exception if no access is possible at the moment.
    /// </summary>
    /// <exception cref="NoCadViewAccessException">Thrown if no access is possible.</exception>
    void VerifyAccess();
}
