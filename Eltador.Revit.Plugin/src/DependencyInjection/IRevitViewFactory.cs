/*
 * Contract that builds a RevitView from an ICadDocument and a Revit 3D view.
 */
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.Views;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin.DependencyInjection
{
    public interface IRevitViewFactory
    {
        RevitView CreateView(ICadDocument document, View3D view3D);
    }
}
