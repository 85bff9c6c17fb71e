/*
 * Resolves a new ExportContext from the injected IServiceProvider on each Create call, handing
 * over the given View3D, ExportCache and CancellationToken as DependencyOverride values; the
 * factory itself is registered as a transient in Bootstrapper.
 */
using Autodesk.Revit.DB;
using Eltador.Bootstrapping;
using Eltador.Revit.Plugin.RenderingSync;
using System;
using System.Threading;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class ExportContextFactory
  {
    private readonly IServiceProvider _container;

    public ExportContextFactory(IServiceProvider container)
    {
      _container = container;
    }

    public ExportContext Create(View3D view, ExportCache exportCache, CancellationToken cancellationToken)
    {
      return _container.Resolve<ExportContext>(
        DependencyOverride.Create(view),
        DependencyOverride.Create(exportCache),
        DependencyOverride.Create(cancellationToken));
    }

  }
}
