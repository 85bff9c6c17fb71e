/*
 * Builds rendering sessions through the Unity container, supplying the given live viewport and
 * cancellation token in place of whatever the container would otherwise resolve for those two
 * types.
 */
using Eltador.Cad.RenderingSync;
using System.Threading;
using Unity;
using Unity.Resolution;

namespace Eltador.Sketchup.Plugin;

public class SketchupRenderingSessionFactory
{
    private readonly IUnityContainer _container;
    public SketchupRenderingSessionFactory(IUnityContainer container)
    {
        _container = container;
    }

    public SketchupRenderingSession CreateRenderingSession(ISynchronizedLiveViewport liveViewport, CancellationToken cancellationToken)
    {
        // The overrides apply only to this resolve call, so each session gets its own viewport and
        // token while its other dependencies come from the container.
        return _container.Resolve<SketchupRenderingSession>(
            new DependencyOverride<ISynchronizedLiveViewport>(liveViewport),
            new DependencyOverride<CancellationToken>(cancellationToken)
        );
    }
}
