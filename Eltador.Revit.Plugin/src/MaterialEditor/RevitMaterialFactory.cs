/*
 * Builds RevitMaterial instances from the service container, passing the Revit material and
 * document as overrides while the container resolves the remaining constructor dependencies.
 */
using Autodesk.Revit.DB;

using Eltador.Bootstrapping;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin.MaterialEditor;

public class RevitMaterialFactory : IRevitMaterialFactory
{
    private readonly IServiceProvider _container;
            
    public RevitMaterialFactory(IServiceProvider container)
    {
        _container = container;
    }

    public RevitMaterial CreateMaterial(Material material, ICadDocument document)
    {
        return _container.Resolve<RevitMaterial>(
            DependencyOverride.Create(material),
            DependencyOverride.Create(document));
    }
}
