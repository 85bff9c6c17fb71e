/*
 * Implements IRevitMaterialFactory by resolving a RevitMaterial from the injected IServiceProvider
 * on every CreateMaterial call, passing the Revit Material and the CAD document as
 * DependencyOverride values.
 */
using Autodesk.Revit.DB;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.Revit.Plugin.Materials.MaterialEditor;
using System;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class RevitMaterialFactory : IRevitMaterialFactory
  {
    private readonly IServiceProvider _container;

    public RevitMaterialFactory(IServiceProvider container)
    {
      _container = container;
    }

    public RevitMaterial CreateMaterial(Material material, ICadDocument document)
    {
      return _container.Resolve<RevitMaterial>(DependencyOverride.Create(material),
                                               DependencyOverride.Create(document));
    }
  }
}
