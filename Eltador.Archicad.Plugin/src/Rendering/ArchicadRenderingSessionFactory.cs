/*
 * Resolves a new rendering session from the Unity container on each call, overriding its
 * ILiveViewport dependency with the given viewport.
 */
using Eltador.Cad.RenderingSync;
using Unity;
using Unity.Resolution;

namespace Eltador.Archicad.Plugin.Rendering;

public class ArchicadRenderingSessionFactory
{
    private readonly IUnityContainer _container;

    public ArchicadRenderingSessionFactory(IUnityContainer container)
    {
        _container = container;    
    }

    public ArchicadRenderingSession CreateRenderingSession(ILiveViewport liveViewport)
    {
        return _container.Resolve<ArchicadRenderingSession>(
            new DependencyOverride<ILiveViewport>(liveViewport));
    }
}
