using Eltador.Cad.RenderingSync;
using Unity;
using Unity.Resolution;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents a Revit rendering session factory.
    /// </summary>
    public class RevitRenderingSessionFactory
    {
        /// <summary>
        /// The session is resolved per call, so each live sync gets a fresh session object.
        /// </summary>
        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitRenderingSessionFactory" /> class.
        /// </summary>
        /// <param name="container">The <see cref="IUnityContainer" />.</param>
        public RevitRenderingSessionFactory(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Creates a Revit rendering session.
        /// </summary>
        /// <param name="liveViewport">The <see cref="ILiveViewport" />.</param>
        /// <returns>A new <see cref="RevitRenderingSession" />.</returns>
        public RevitRenderingSession CreateRevitRenderingSession(ILiveViewport liveViewport)
        {
            // Only the viewport is overridden; all other dependencies come from the container's
            // registrations.
            return _container.Resolve<RevitRenderingSession>(new DependencyOverride<ILiveViewport>(liveViewport));
        }
    }
}
