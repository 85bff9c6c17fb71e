using Autodesk.Revit.DB;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Unity;
using Unity.Resolution;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// A factory to create <see cref="RevitBimElement"/>.
    /// </summary>
    public class RevitBimElementFactory
    {
        private readonly IUnityContainer _container;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitBimElementFactory"/> class.
        /// </summary>
        /// <param name="container">Dependency container used for initialization.</param>
        public RevitBimElementFactory(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Creates a new bim element for a given element.
        /// </summary>
        /// <param name="document">Element's document</param>
        /// <param name="element">Element to create synchronized element for.</param>
        /// <param name="pathsToGeometry">Paths leading to the element's geometry within the exported world.</param>
        public RevitBimElement CreateBimElement(ICadDocument document, Element element, TreePath[] pathsToGeometry)
        {
            // The container builds the element with its other dependencies, such as the
            // dispatcher, while these overrides supply the per-call document, element and geometry
            // paths.
            return _container.Resolve<RevitBimElement>(
                    new DependencyOverride<ICadDocument>(document),
                    new DependencyOverride<Element>(element),
                    new DependencyOverride<TreePath[]>(pathsToGeometry)
            );
        }
    }
}
