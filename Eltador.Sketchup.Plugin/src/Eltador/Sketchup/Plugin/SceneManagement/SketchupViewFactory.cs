using Eltador.Sketchup.SketchupApi.Sketchup;
using Unity;
using Unity.Resolution;

namespace Eltador.Sketchup.Plugin.SceneManagement
{
    /// <summary>
    /// Factory class for creating the <see cref="SketchupView"/> class.
    /// Just for resolving <see cref="SketchupView"/>.
    /// </summary>
    public class SketchupViewFactory
    {
        private readonly IUnityContainer _container;

        /// <summary>
        /// Creates a new instance of the <see cref="SketchupViewFactory"/> class.
        /// </summary>
        /// <param name="container"></param>
        public SketchupViewFactory(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Resolves a <see cref="SketchupView"/> instance out of the dependency container.
        /// </summary>
        /// <param name="document">The <see cref="SketchupDocument"/> that owns the new view.</param>
        /// <param name="page">The page that the new view represents.</param>
        public SketchupView CreateView(SketchupDocument document, IPage page)
        {
            // The document and page are per-call overrides, so they must not be registered in the
            // container. Every other constructor argument of SketchupView comes from the
            // container, and each call creates a new view.
            return _container.Resolve<SketchupView>(
                new DependencyOverride<SketchupDocument>(document),
                new DependencyOverride<IPage>(page));
        }
    }
}
