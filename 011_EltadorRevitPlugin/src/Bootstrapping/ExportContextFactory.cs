using System.Threading;
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.Export;
using Unity;
using Unity.Resolution;

namespace Eltador.Revit.Plugin.Bootstrapping
{
    /// <summary>
    /// Allows for the creation of export context objects using the IoC container.
    /// </summary>
    public class ExportContextFactory
    {
        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportContextFactory"/> class.
        /// </summary>
        /// <param name="container">The container used to resolve export contexts.</param>
        public ExportContextFactory(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Creates a new export context using the injection container.
        /// </summary>
        /// <param name="view">The view for this export context.</param>
        /// <param name="exportCache">Cache handler for this export context.</param>
        /// <param name="cancellationToken">The cancellation token linked to this export context.</param>
        public ExportContext Create(View3D view, ExportCache exportCache, CancellationToken cancellationToken)
        {
            // View, cache and token vary per export and are not in the container, so they are
            // passed as overrides while every other constructor argument of ExportContext is
            // resolved normally.
            return _container.Resolve<ExportContext>(
                new DependencyOverride<View3D>(view),
                new DependencyOverride<ExportCache>(exportCache),
                new DependencyOverride<CancellationToken>(cancellationToken));
        }
    }
}
