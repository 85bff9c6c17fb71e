/*
 * Resolves a RevitRenderingSession from the container with ISynchronizedLiveViewport overridden by
 * the given viewport. Each session therefore gets its own viewport, while its other dependencies
 * come from the container.
 */
using Eltador.Bootstrapping;
using Eltador.Cad.RenderingSync;

namespace Eltador.Revit.Plugin;

public class RevitRenderingSessionFactory
{
    private readonly IServiceProvider _container;

    public RevitRenderingSessionFactory(IServiceProvider container)
    {
        _container = container;
    }

    public RevitRenderingSession CreateRevitRenderingSession(ISynchronizedLiveViewport liveViewport)
    {
        return _container.Resolve<RevitRenderingSession>(
            DependencyOverride.Create<ISynchronizedLiveViewport>(liveViewport));
    }
}
