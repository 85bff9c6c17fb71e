/*
 * Builds SollavexView instances through the Unity container, overriding only the document and view
 * entry on each call while the container supplies the remaining constructor dependencies.
 */
using Unity;
using Unity.Resolution;
using Eltador.Cad.Documents;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using ViewEntry = Eltador.Sollavex.Plugin.Models.ViewEntry;

namespace Eltador.Sollavex.Plugin;

public class SollavexViewFactory : ISollavexViewFactory
{
    private readonly IUnityContainer _container;

    public SollavexViewFactory(IUnityContainer container)
    {
        _container = container;
    }

    public ISollavexView CreateView(ICadDocument document, ViewEntry viewEntry)
    {
        return _container.Resolve<SollavexView>(new DependencyOverride<ICadDocument>(document),
                                                   new DependencyOverride<ViewEntry>(viewEntry));
    }
}
