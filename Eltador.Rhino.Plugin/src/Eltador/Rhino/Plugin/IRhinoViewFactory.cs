/*
 * Creates a view with the given name for a given Rhino document.
 */
namespace Eltador.Rhino.Plugin
{
  using Eltador.Rhino.Plugin.Documents;
  using Eltador.Rhino.Plugin.Views;

  public interface IRhinoViewFactory
  {
    RhinoView CreateView(RhinoDocument document, string name);
  }
}
