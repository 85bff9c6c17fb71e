/*
 * Implements IRevitViewFactory by resolving a RevitView from the injected IServiceProvider,
 * passing the CAD document and the Revit View3D as DependencyOverride values on each CreateView
 * call.
 */
using Autodesk.Revit.DB;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.Revit.Plugin.Views;
using System;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class RevitViewFactory : IRevitViewFactory
  {
    private readonly IServiceProvider _container;

    public RevitViewFactory(IServiceProvider container)
    {
      _container = container;
    }

    public RevitView CreateView(ICadDocument document, View3D view3D)
    {
      return _container.Resolve<RevitView>(DependencyOverride.Create(document),
                                           DependencyOverride.Create(view3D));
    }
  }
}
