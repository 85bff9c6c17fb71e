/*
 * Builds an ISollavexRenderingSession for a live viewport by resolving it from the container, with
 * the viewport and cancellation token overridden by the values passed to Create and all other
 * dependencies taken from registrations.
 */
using Eltador.Cad.RenderingSync;
using System.Threading;
using Unity;
using Unity.Resolution;

namespace Eltador.Sollavex.Plugin
{
    public class RenderingSessionFactory : IRenderingSessionFactory
    {
        private readonly IUnityContainer _container;

        public RenderingSessionFactory(IUnityContainer container)
        {
            _container = container;
        }

        public ISollavexRenderingSession Create(ILiveViewport liveViewport, CancellationToken cancellationToken)
        {
            return _container.Resolve<ISollavexRenderingSession>(new DependencyOverride<ILiveViewport>(liveViewport),
                new DependencyOverride<CancellationToken>(cancellationToken));
        }
    }
}
