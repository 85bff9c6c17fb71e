using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;


namespace Eltador.Sketchup.Plugin.SceneManagement;

/// <summary>
/// Collection of views that resolves pages to ISketchupView instances; a null page means the
/// current one.
/// </summary>
public interface ISketchupViews : ICadViews
{
    /// <summary>
    /// Gets a view, either by interpreting a raw id or by creating an ISketchupView instance.
    /// </summary>
    /// <param name="page">Page, can be null for current page.</param>
    ISketchupView Get(IPage page);
}
