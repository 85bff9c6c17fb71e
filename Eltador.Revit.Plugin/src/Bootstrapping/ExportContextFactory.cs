/*
 * Builds ExportContext instances through the service provider. The view, export cache and
 * cancellation token are passed as per-call overrides, and the container supplies the remaining
 * constructor dependencies.
 */
using System;
using System.Threading;
using Autodesk.Revit.DB;
using Eltador.Bootstrapping;

namespace Eltador.Revit.Plugin.Bootstrapping
{
   public class ExportContextFactory
   {
      private readonly IServiceProvider _container;

      public ExportContextFactory(IServiceProvider container)
      {
         _container = container;
      }

      public Export.ExportContext Create(View3D view, Export.ExportCache exportCache, CancellationToken cancellationToken)
      {
         return _container.Resolve<Export.ExportContext>(DependencyOverride.Create(view), DependencyOverride.Create(exportCache),
                                                         DependencyOverride.Create(cancellationToken));
      }
   }
}
