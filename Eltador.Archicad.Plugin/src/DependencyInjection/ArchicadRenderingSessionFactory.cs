/*
 * Creates an ArchicadRenderingSession through the container and passes the given live viewport as
 * an override. Each session is therefore tied to its own viewport, while its other dependencies
 * come from registrations.
 */
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Bootstrapping;

namespace Eltador.Archicad.Plugin.DependencyInjection;

public class ArchicadRenderingSessionFactory
{
    private readonly IServiceProvider _container;

    public ArchicadRenderingSessionFactory(IServiceProvider container)
    {
        _container = container;
    }

    public ArchicadRenderingSession CreateRenderingSession(ISynchronizedLiveViewport liveViewport)
    {
        return _container.Resolve<ArchicadRenderingSession>(
            DependencyOverride.Create(liveViewport)
        );
    }
}
