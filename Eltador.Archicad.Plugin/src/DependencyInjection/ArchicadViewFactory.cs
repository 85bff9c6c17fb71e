/*
 * Creates ArchicadView instances through the container, supplying the view description as a
 * per-call override and resolving all other dependencies from registrations.
 */
using Eltador.Archicad.Plugin.Views;
using Eltador.Bootstrapping;

namespace Eltador.Archicad.Plugin.DependencyInjection;

public class ArchicadViewFactory
{
    private readonly IServiceProvider _container;

    public ArchicadViewFactory(IServiceProvider container)
    {
        _container = container;
    }

    public ArchicadView CreateView(ArchicadViewDescription description)
    {
        return _container.Resolve<ArchicadView>(
            DependencyOverride.Create(description)
        );
    }
}
