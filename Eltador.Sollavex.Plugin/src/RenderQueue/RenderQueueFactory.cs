/*
 * Builds a render queue for a given document by resolving IRenderQueue from the Unity container,
 * with the container's ISollavexDocument dependency replaced by that document.
 */
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.RenderQueue.Transaction;
using Unity;
using Unity.Resolution;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    /// <inheritdoc />
    public class RenderQueueFactory : IRenderQueueFactory
    {
        private readonly IUnityContainer _container;

        public RenderQueueFactory(IUnityContainer container)
        {
            _container = container;
        }

        /// <inheritdoc />
        public IRenderQueue CreateRenderQueue(ISollavexDocument document)
        {
            // The override applies only to this resolve call, so each document gets its own
            // injected document argument.
            return _container.Resolve<IRenderQueue>(new DependencyOverride<ISollavexDocument>(document));
        }
    }
}
