/*
 * Resolves a RevitBimElement from the injected IServiceProvider on each call, handing over the CAD
 * document, the Revit Element and the associated FlatWorld instance ids as DependencyOverride
 * values; it is registered as a transient in Bootstrapper.
 */
using Autodesk.Revit.DB;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;
using Eltador.Revit.Plugin.Bim;
using System;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class RevitBimElementFactory
  {
    private readonly IServiceProvider _container;

    public RevitBimElementFactory(IServiceProvider container)
    {
      _container = container;
    }

    public RevitBimElement CreateBimElement(ICadDocument document, Element element, FlatWorldContentInstanceId[] associatedInstanceIds)
    {
      return _container.Resolve<RevitBimElement>(
        DependencyOverride.Create(document),
        DependencyOverride.Create(element),
        DependencyOverride.Create(associatedInstanceIds));
    }
  }
}
